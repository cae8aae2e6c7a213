using UnityEngine;

namespace Example
{
    /// <summary>
    /// The build list, each scene built in code as its scene file would hold it.
    /// </summary>
    public static partial class Scenes
    {
        public static void Register()
        {
            Engine.RegisterScene("Splash", Splash);
            Engine.RegisterScene("piscgame", Piscgame);
            Engine.RegisterScene("MenuIniziale", MenuIniziale);
            Engine.RegisterScene("Ready", Ready);
            Engine.RegisterScene("SplashAndroid", SplashAndroid);
            Engine.RegisterScene("TwoPlayerMenu", TwoPlayerMenu);
        }
    }
}
