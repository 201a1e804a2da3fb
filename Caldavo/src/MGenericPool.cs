using System;
using System.Collections.Generic;
using UnityEngine;

namespace Caldavo
{
    /// <summary>
    /// Pool of MPoolable objects, capped by a maximum count when it is above 0; objects leave
    /// through GetObject and return through PutObject.
    /// </summary>
    public class MGenericPool
    {
        // members //
        protected HashedPoolableList<MPoolable> _objects;
        protected Func<MPoolable> _creationFunc;
        protected bool _warnOnCreate;
        protected int _initialCapacity;
        protected int _maximumCapacity;
        protected int _numCreated;
        // properties //

        // get Max capacity
        public int MaximumCapacity { get { return _maximumCapacity; } }

        // number of objects ever created in pool. if this number starts to
        // ramp upward then the buffer-time may need to increase
        public int NumCreated { get { return _numCreated; } }

        // number of current objects in pool
        public virtual int Count { get { return _objects.Count; } }
        
        // number of objects left, total, before hitting the max capacity.
        // if no max capacity is present the result is not meaningful.
        public virtual int Headroom { get { return _maximumCapacity - Count; } }
        
        /// <summary>
        /// runs the Init function
        /// </summary>
        /// <param name="initialCapacity">
        /// how many objects to create on init. optional. default is 0.
        /// </param>
        /// <param name="maxCapacity">
        /// 0 or less means no limit, not providing a maximum capacity might result in unlimited object creation. manage your self.
        /// The object pool respects the max capacity: objects returned beyond it are rejected.
        /// optional
        /// </param>
        /// <param name="creationFunc">
        /// how new objects are created. 
        /// without it, no objects are created.
        /// </param>
        /// <param name="warnOnCreate"></param>
        public MGenericPool(int extendCount = 0, int maxCount = 0, Func<MPoolable> createFunction = null, bool isVerbose = false)
        {
            // Arguments map in order to initialCapacity, maxCapacity, creationFunc and
            // warnOnCreate.
            Init(extendCount, maxCount, createFunction, isVerbose);
        }
        
        /// <summary>
        /// Init the pool.
        /// </summary>
        /// <param name="initialCapacity">how many objects to create on init. optional. default is 0.</param>
        /// <param name="maxCapacity">0 or less means no limit, not providing a maximum capacity might result in unlimited object creation. manage your self.
        /// The object pool respects the max capacity: objects returned beyond it are rejected.
        /// optional</param>
        /// <param name="creationFunc">how new objects are created. without it, no objects are created.</param>
        /// <param name="warnOnCreate"></param>
        protected void Init(int initialCapacity = 0, int maxCapacity = 0, Func<MPoolable> creationFunc = null, bool warnOnCreate = false)
        {
            if (creationFunc != null)
            {
                _creationFunc = creationFunc;
            }

            _warnOnCreate = warnOnCreate;

            // ensure max capacity makes sense
            if (maxCapacity <= 0)
            {
                // Any negative maximum becomes 0, which means no limit.
                maxCapacity = 0;
            }
            
            _maximumCapacity = maxCapacity;

            // ensure initial capacity makes sense
            if (initialCapacity < 0)
            {
                initialCapacity = 0;
            }
            else if (maxCapacity > 0 && initialCapacity > maxCapacity)
            {
                // The initial fill never goes past the maximum, e.g. initial 10 with max 4 creates
                // 4.
                initialCapacity = maxCapacity;
            }

            _initialCapacity = initialCapacity;
            _objects = new HashedPoolableList<MPoolable>(initialCapacity);
            // Prefills only when a creation function is set; without one the first null ends the
            // fill.
            EnsureBuffer(initialCapacity);
        }

        /// <summary>
        /// Only call this from MPool, please.
        /// </summary>
        internal void UpdatePoolables()
        {
            // Don't updateInstances if it's turned off in the config
            if (!MManager.Config.EnableInstanceUpdates) return;
            // Backward, so an object leaving the pool during its own Update does not cause the
            // next one to be skipped. Every pooled object must be an MStatefulPoolable, or the
            // cast yields null.
            for (int i = _objects.Count - 1; i >= 0; i--)
            {
                (_objects[i] as MStatefulPoolable).Update();
            }
        }

        /// <summary>
        /// use this only with great care
        /// </summary>
        /// <returns>A copy of the pooled objects</returns>
        internal MPoolable[] GetObjects()
        {
            MPoolable[] result = new MPoolable[_objects.Count];
            _objects.CopyTo(ref result);
            return result;
        }

        /// <summary>
        /// ensures the pool has the full buffer before init
        /// returns difference between current capacity and requested number of objects
        /// </summary>
        public virtual int EnsureBuffer(int buffer)
        {
            if (buffer <= 0)
            {
                return 0;
            }
            
            // Example: buffer 5, Count 2 gives 3, minus one per object added; the result is how
            // many are still missing, and it is negative when Count already exceeds the buffer.
            int retVal = buffer - Count;

            while (_objects.Count < buffer)
            {
                if (_maximumCapacity <= 0 || Headroom > 0)
                {
                    // Stops when creation gives null or the pool refuses, so a missing creation
                    // function cannot loop forever.
                    if (!PutObject(CreateNewObject()))
                    {
                        break;
                    }
                    retVal--;
                }
                else
                {
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Never call this directly unless you want snazzy custom behaviour for you pool.
        /// </summary>
        protected virtual MPoolable CreateNewObject()
        {
            // Counts creation attempts, including those that return null.
            _numCreated++;

            if (_creationFunc != null)
            {
                return _creationFunc();
            }

            return null;
        }

        /// <summary>
        /// gets an object from the pool, removing it from the pool.
        /// creates a new object if the pool is empty and the max capacity allows it.
        /// </summary>
        public virtual MPoolable GetObject()
        {
            MPoolable retVal = null;

            // return an object in our pool
            if (_objects.Count > 0)
            {
                // Takes from the front of the list.
                retVal = _objects[0];
                _objects.RemoveAt(0);
            }
            else if (_maximumCapacity <= 0 || _numCreated < _maximumCapacity)
            {
                retVal = CreateNewObject();
            }

            return retVal;

        }


        /// <summary>
        /// this is useful if you want to reap a unit from the pool
        /// without resetting it first.
        /// in my extreme laziness, you dont get back the item you removed directly
        /// do with this how you will!
        /// </summary>
        public virtual bool RemoveObject(MPoolable obj)
        {
            // removed from pool only
            if (_objects.Contains(obj))
            {
                _objects.Remove(obj);
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Puts an object in the pool.
        /// returns false if the object is null or the pool is already full, else true.
        /// </summary>
        public virtual bool PutObject(MPoolable obj)
        {
            // ignore nulls
            if (obj == null)
            {
                return false;
            }

            // already contains this object?
            if (_objects.Contains(obj))
            {
                // A duplicate counts as stored but is not added twice.
                return true;
            }

            // reject those in excess of caps
            if (_maximumCapacity > 0 && Count >= _maximumCapacity)
            {
                return false;
            }

            _objects.Add(obj);

            return true;
        }
    }
}
