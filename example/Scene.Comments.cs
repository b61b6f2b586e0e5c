using UnityEngine;

namespace Example
{
    public static partial class Scene
    {
        private static void Comments(GameObject root)
        { }
    }
}
