// The program's entry: Unity's part of the start. It hands the engine the game folder and the scenes, loads the first
// scene and runs the frame loop until the application quits.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Scenes.Install();
            SceneManager.LoadScene(Scenes.Boot);
            PlayerLoop.Run();
            return 0;
        }
    }
}
