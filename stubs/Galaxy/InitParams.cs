// Stand-in for the GOG Galaxy SDK's InitParams: the game's credentials handed to GalaxyInstance.Init.
namespace Galaxy.Api
{
    public class InitParams
    {
        /// <summary>
        /// Both credentials are dropped here; nothing keeps them.
        /// </summary>
        public InitParams(string clientID, string clientSecret)
        {
        }
    }
}
