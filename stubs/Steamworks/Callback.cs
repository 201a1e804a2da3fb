// Stand-in for Steamworks.NET's Callback<T>: a registered listener for a Steam broadcast;
// with no Steam client nothing is ever broadcast, so the handler is never called.
namespace Steamworks
{
    public sealed class Callback<T> where T : struct
    {
        public delegate void DispatchDelegate(T param);

        public Callback(DispatchDelegate func)
        {
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>(func);
        }
    }
}
