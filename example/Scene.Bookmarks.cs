using UnityEngine;

namespace Example
{
    public static partial class Scene
    {
        private static void Bookmarks(GameObject root)
        { }
    }
}
