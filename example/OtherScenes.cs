using UnityEngine;

namespace Example
{
    public static partial class Scenes
    {
        public static void Splash()
        {
            Build.MainCamera();
        }

        public static void SplashAndroid()
        {
            Build.MainCamera();
        }

        public static void TwoPlayerMenu()
        {
            Build.MainCamera();
        }
    }
}
