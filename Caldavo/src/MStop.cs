namespace Caldavo
{
    ///<summary> Class for forming Caldavo message to stop playables </summary>
    public class MStop : MEvent
    {
        ///<summary>Target playable</summary>
        public MPlayable Target;

        ///<summary>Time to stop IMMEDIATLY after sanding the message</summary>
        public float FadeOutTime;
    }
}
