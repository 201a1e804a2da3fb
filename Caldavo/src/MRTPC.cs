using System.Collections.Generic;
using UnityEngine;

namespace Caldavo
{
    ///<summary> Playable property, controls Runtime Parameter Controls</summary>
    [System.Serializable]
    public class MRtpcProp : MProperty
    {
        public List<MModulationItem> Items = new List<MModulationItem>();
    }

    ///<summary> Item structure, controls modulation from RTPCItem to Target</summary> 
    [System.Serializable]
    public class MModulationItem
    {
        public MRtpcManager.Parameters Input;

        /// <summary>
        /// The hash is serialized with the name, so it is available after load without the RtpcName
        /// setter running.
        /// </summary>
        [SerializeField]
        private int _hash = 0;

        public MRtpcManager.Targets Output;
        public AnimationCurve Curve;

        ///<summary>Will play the modulation once, when played, instead of countinously</summary> 
        public bool TriggerOnly = true;

        /// <summary>String value of RTPC to follow - set to MRtpcParam.Type to RTPC</summary>
        public string RtpcName
        {
            get
            {
                return _rtpcName;
            }
            // Assigning the name also recomputes RtpcHash, keeping the two in step.
            set
            {
                RtpcHash = MRtpcManager.GetHash(value);
                _rtpcName = value;
            }
        }

        [SerializeField]
        private string _rtpcName = string.Empty;

        public int RtpcHash 
        { 
            get 
            {
                return _hash; 
            } 
            private set
            {
                _hash = value;
            }
        }

        /// <summary>
        /// The default curve is flat at zero, with keys at 0 and 1.
        /// </summary>
        public MModulationItem()
        {
            this.Curve = new AnimationCurve();
            this.Curve.AddKey(0, 0);
            this.Curve.AddKey(1, 0);
        }

        /// <summary>
        /// RtpcHash only matters when Input is RTPC; the names themselves are never compared, and
        /// the curves are compared with AnimationCurve.Equals.
        /// </summary>
        public bool Equals(MModulationItem compareTo)
        {
            bool result = (TriggerOnly == compareTo.TriggerOnly) && (Input == compareTo.Input) && (Output == compareTo.Output) && Curve.Equals(compareTo.Curve);

            if (Input == MRtpcManager.Parameters.RTPC && RtpcHash != compareTo.RtpcHash)
                result = false;

            return result;
        }
    }
}
