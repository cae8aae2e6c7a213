using UnityEngine;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>The menu scene.</summary>
        public static void MenuIniziale()
        {
            Build.MainCamera();
        }
    }
}
