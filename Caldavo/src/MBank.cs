/*
 * Asset that caches its object name, and a hash of that name from MRtpcManager.GetHash, each time
 * Unity enables it.
 */
using UnityEngine;

namespace Caldavo
{
    /// <summary>
    /// Caldavo bank file of MEvents and MContainers
    /// </summary>
    [System.Serializable]
    public class MBank : ScriptableObject
    {
        private string _name;
        public string Name { get { return _name; } private set { _name = value; } }

        /// <summary>
        /// Starts at -1 until OnEnable stores the name hash.
        /// </summary>
        private int _hash = -1;
        public int Hash { get { return _hash; } private set { _hash = value; } }
        

        public virtual void OnEnable()
        {
            _name = name;
            int n = MRtpcManager.GetHash(name);
            if (_hash != n)
            {
                _hash = n;
            }
        }

    }
}
