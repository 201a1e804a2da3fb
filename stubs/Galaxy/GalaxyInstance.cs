// Stand-in for the GOG Galaxy SDK's GalaxyInstance: no Galaxy client runs here, so Init throws
// GalaxyInstance.Error as the SDK does when it cannot start, and the stats interface is never available.
using System;

namespace Galaxy.Api
{
    public static class GalaxyInstance
    {
        // The error the SDK raises when a call cannot be served.
        public class Error : Exception
        {
            public Error(string message) : base(message)
            {
            }
        }

        // There is no Galaxy client to connect to: initialisation always fails.
        public static void Init(InitParams initParams)
        {
            throw new Error("Galaxy client is not running: failed to initialize the Galaxy Peer");
        }

        // Without a successful Init there is nothing to process.
        public static void ProcessData()
        {
        }

        public static void Shutdown(bool unloadModule)
        {
        }

        // Achievements and stats need an initialised Galaxy Peer, which is never there.
        public static IStats Stats()
        {
            throw new Error("Galaxy Peer is not initialized");
        }
    }
}
