using UnityEngine;

namespace Caldavo
{
    ///<summary> Class for forming Caldavo message for controlling Parameters in RTPCs </summary>
    public class MParam : MEvent
    {
        ///<summary>Target Parameter group /// <para/> RTPC = all RTPCs; /// <para/> Global = Parameters set to Global /// <para/> PlayMode = Parameters of Sounds with PlayMode</summary>
        public MRtpcManager.Parameters Parameter;

        ///<summary>RTPC control mode, set paramater to a new value or multiply it with the value. For Global Paremter use OUTPUT and affect MObject.OutputGroup, also do not use multiplicative mode there</summary>
        public bool RelativeMode;

        ///<summary> Value to be set or multiplied by</summary>
        public float Value;
    }
}
