// Stand-in for Steamworks.NET's CallResult<T>: waits for a Steam call's result;
// with no Steam client the result never arrives, so the handler is never called.
namespace Steamworks
{
    public sealed class CallResult<T> where T : struct
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        public CallResult(APIDispatchDelegate func = null)
        {
        }

        public static CallResult<T> Create(APIDispatchDelegate func = null)
        {
            return new CallResult<T>(func);
        }

        // Waits for the given call; an absent Steam only hands out invalid calls, which never complete.
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
        }
    }
}
