using UnityEngine;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>The game scene.</summary>
        public static void Piscgame()
        {
            Build.MainCamera();
        }

        /// <summary>The intro before the game.</summary>
        public static void Ready()
        {
            Build.MainCamera();
        }
    }
}
