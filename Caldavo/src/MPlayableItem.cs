/*
 * One container entry that points at either an AudioClip or an MObject, with its own volume,
 * weight and RTPC modulation list. The Content setter keeps Type, the two backing fields and Name
 * in step, so after any assignment at most one backing field is non-null. SetType re-runs that
 * setter from the serialized fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Caldavo
{
    /// <summary> Stucture that stores container item with its optional properties </summary>
    [System.Serializable]
    public class MPlayableItem : IComparable<MPlayableItem>
    {
        public MPlayableType Type;

        [SerializeField]
        internal AudioClip _clip;
        [SerializeField]
        internal MObject _object;

        public UnityEngine.Object Content
        {
            get
            {
                switch (Type)
                {
                    case MPlayableType.AudioClip:
                        return _clip;

                    case MPlayableType.MObject:
                        return _object;
                }
                return null;
            }
            // Assigning null or an unsupported type resets the entry to NONE with Name "NULL".
            // Only an unsupported non-null value logs an error.
            set
            {
                if (value is AudioClip)
                {
                    Type = MPlayableType.AudioClip;
                    _clip = value as AudioClip;
                    _object = null;
                    Name = _clip.name;
                }
                else if (value is MObject)
                {
                    Type = MPlayableType.MObject;
                    _object = value as MObject;
                    _clip = null;
                    Name = _object.name;
                }
                else
                {
                    if (value != null)
                        Debug.LogError("MPlayableItem does not support objects of type " + value.GetType());
                    Type = MPlayableType.NONE;
                    _clip = null;
                    _object = null;
                    Name = "NULL";
                }
            }
        }
        public float Volume;

        [SerializeField]
        public List<MModulationItem> Rtpc = new List<MModulationItem>();

        public int Weight = 1;

        private string name = string.Empty;
        public string Name { get { return name; } internal set { name = value; } }

        public MPlayableItem(UnityEngine.Object input, float volume = 0, int weight = 1)
        {
            Content = input;
            Volume = volume;
            Weight = weight;
        }

        /// <summary>
        /// When both fields are set, the clip wins and the object is cleared. The method returns
        /// the resulting Type.
        /// </summary>
        public MPlayableType SetType()
        {
            if (_clip == null)
            {
                if (_object == null)
                    Content = null;
                else
                    Content = _object;
            }
            else
                Content = _clip;

            return Type;
        }

        /// <summary>
        /// Orders items alphabetically by Name, using culture-sensitive string comparison.
        /// </summary>
        public int CompareTo(MPlayableItem compared)
        {
            return Name.CompareTo(compared.Name);
        }

        /// <summary>
        /// Content is compared by reference, along with Volume, Weight and Name. The Rtpc list is
        /// not compared.
        /// </summary>
        public bool Equals(MPlayableItem item)
        {
            if ((Content == item.Content) && Volume == item.Volume && Weight == item.Weight && Name == item.Name)
                return true;
            return false;
        }
    }
}
