// The game's start: does what the Unity player does. It registers the scenes that the game's code loads,
// loads the boot scene and runs the stand-in player loop until the game quits (or, when a frame count is
// given as the only argument, for that many frames).
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = args.Length > 0 ? int.Parse(args[0]) : -1;
            Scenes.register(AppContext.BaseDirectory);
            SceneManager.LoadScene(Scenes.campaignMap);
            int ran = PlayerLoopHost.Run(frames);
            if (frames >= 0 && ran >= frames)
            {
                // the frames asked for have run: the game quits as when its window is closed
                Application.Quit();
                PlayerLoopHost.Run(1);
            }
            Console.WriteLine("ran " + ran + " frames, " + Time.time.ToString("0.0") + " s of game time");
            return 0;
        }
    }
}
