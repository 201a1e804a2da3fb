// Stand-in for the GOG Galaxy SDK's achievements-and-stats interface, with the members the game's
// achievement code calls on GogGalaxyManager.StatsAndAchievements. GalaxyInstance.Stats() never hands
// one out here, because the Galaxy client is absent.
namespace Galaxy.Api
{
    public interface IStats
    {
        bool GetAchievement(string name);

        void SetAchievement(string name);

        int GetStatInt(string name);

        void SetStatInt(string name, int value);

        float GetStatFloat(string name);

        void SetStatFloat(string name, float value);
    }
}
