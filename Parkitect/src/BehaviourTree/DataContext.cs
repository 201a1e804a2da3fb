using System.Collections.Generic;
using UnityEngine;

namespace BehaviourTree
{
    /// <summary>
    /// The values the nodes of one behaviour tree share: the behaviour and the nodes store values under names
    /// ("position", "path", ...) that later nodes read. Reading a name that holds nothing (or a value of another type)
    /// gives the type's default value.
    /// </summary>
    public class DataContext
    {
        public readonly Person person;

        public readonly GameController gameController;

        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public DataContext(Person person, GameController gameController)
        {
            this.person = person;
            this.gameController = gameController;
        }

        public void set(string key, object value)
        {
            // Overwrites any value already stored under the key, whatever its type.
            values[key] = value;
        }

        public T get<T>(string key)
        {
            object value;
            // The type check also turns a stored null into default(T) instead of throwing.
            if (values.TryGetValue(key, out value) && value is T)
            {
                return (T)value;
            }

            return default(T);
        }

        public Vector3 getVector3(string key)
        {
            return get<Vector3>(key);
        }

        /// <summary>
        /// Forgets every value, as when the behaviour starts again.
        /// </summary>
        public void reset()
        {
            // The person and the game controller stay; only the stored values are dropped.
            values.Clear();
        }
    }
}
