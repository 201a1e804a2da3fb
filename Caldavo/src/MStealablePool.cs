/*
 * Pool that also indexes its stored objects by priority, so an object can be taken back out by
 * priority. PutObject adds an object to the priority cache before the base pool stores it.
 * GetObject and RemoveObject drop the object from the cache. StealObject picks an object from an
 * allowed priority bucket and removes it from both the cache and the pool. The cache relies on
 * GetPriority returning the same byte when an object is added and when it is removed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Caldavo
{
    public class MStealablePool : MGenericPool
    {
        private Dictionary<byte, List<MPoolable>> _priorityCache = new Dictionary<byte, List<MPoolable>>();

        public MStealablePool(int extendCount = 0, int maxCount = 0, System.Func<MPoolable> createFunction = null, bool isVerbose = false)
            : base(0, 0, null, false)
        {
            Init(extendCount, maxCount, createFunction, isVerbose);
            _priorityCache = new Dictionary<byte, List<MPoolable>>();
        }

        public override MPoolable GetObject()
        {
            MPoolable output = base.GetObject();
            RemoveFromCache(output);
            return output;
        }

        public override bool RemoveObject(MPoolable obj)
        {
            RemoveFromCache(obj);
            return base.RemoveObject(obj);
        }

        public override bool PutObject(MPoolable obj)
        {
            AddToCache(obj);
            return base.PutObject(obj);
        }

        private void AddToCache(MPoolable obj)
        {
            byte priority = obj.GetPriority();

            List<MPoolable> objCache;

            bool cacheFound = _priorityCache.TryGetValue(priority, out objCache);

            if (!cacheFound)
            {
                objCache = new List<MPoolable>() { obj };
                _priorityCache.Add(priority, objCache);
            }
            else
                objCache.Add(obj);
        }

        private bool RemoveFromCache(MPoolable obj)
        {
            byte priority = obj.GetPriority();

            List<MPoolable> objCache;

            bool cacheFound = _priorityCache.TryGetValue(priority, out objCache);

            if (!cacheFound)
            {
                if (MConfig.VerboseLogging)
                    Debug.Log("Object was not present in cache");
                return false;
            }
            else
            {
                objCache.Remove(obj);
                return true;
            }
        }

        public MPoolable StealObject(byte priority, bool stealSamePriority)
        {
            // Priorities 0 and 1 never steal from their own bucket.
            if (priority <= 1)
                stealSamePriority = false;

            List<byte> allowedPriorities = new List<byte>();

            foreach (var key in _priorityCache.Keys)
            {
                // Because && binds tighter than ||, this reads as (key > 1 && key > priority) ||
                // (key == priority && stealSamePriority). Example: priority 100 with
                // stealSamePriority false allows keys 101 to 255; with it true, key 100 is allowed
                // as well.
                if (key > 1 && key > priority || key == priority && stealSamePriority)
                    allowedPriorities.Add(key);
            }

            if (allowedPriorities.Count <= 0)
                return null;

            MPoolable output = null;
            byte outputI = 255;

            // Buckets are visited in the Keys enumeration order, which Dictionary does not sort by
            // priority. The first non-empty bucket decides the result. If its first object cannot
            // be removed from the pool, the method returns null without trying other buckets.
            for (int i = 0; i < allowedPriorities.Count; i++)
            {
                if (_priorityCache[allowedPriorities[i]].Count > 0)
                {
                    outputI = allowedPriorities[i];
                    output = _priorityCache[outputI][0];

                    if (RemoveObject(output))
                    {
                        // RemoveObject has already taken the object out of this bucket. A bucket
                        // left empty is then deleted so it is not scanned again.
                        _priorityCache[outputI].Remove(output);

                        if (_priorityCache[outputI].Count == 0)
                            _priorityCache.Remove(outputI);

                        return output;
                    }

                    return null;
                }
            }

            return null;
        }
    }
}
