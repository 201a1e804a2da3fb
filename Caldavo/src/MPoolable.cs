using Caldavo;

namespace Caldavo
{
    public class MPoolable
    {
        public float TimeStamp = -1;
        /// <summary>
        /// Default priority is 128; Reset restores it along with a TimeStamp of -1.
        /// </summary>
        protected byte _priority = 128;

        public MPoolable()
        {
        }

        /// <summary>
        /// Returns both fields to their initial values.
        /// </summary>
        protected virtual void Reset()
        {
            TimeStamp = -1;
            _priority = 128;
        }
        public virtual byte GetPriority()
        {
            return _priority;
        }
        public virtual void SetPriority(byte priority)
        {
            _priority = priority;
        }
        #region POOL_CODE
        // Used for pausing, unpausing, and initial play
        protected virtual bool PutPoolActive() { return false; }
        // Used to reset an object or remove it from the pool
        protected virtual bool PutPoolAvailable() { return false; }

        #endregion // POOL_CODE
    }
}
