using UnityEngine;

namespace Example
{
    public static partial class Scene
    {
        /// <summary>The AR camera, cloud recognition and the tracked-target overlay.</summary>
        private static void Recognition(GameObject root)
        { }
    }
}
