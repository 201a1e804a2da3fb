// Stand-in for the GOG Galaxy SDK's InitParams: the game's credentials handed to GalaxyInstance.Init.
namespace Galaxy.Api
{
    public class InitParams
    {
        public string clientID;
        public string clientSecret;

        public InitParams(string clientID, string clientSecret)
        {
            this.clientID = clientID;
            this.clientSecret = clientSecret;
        }
    }
}
