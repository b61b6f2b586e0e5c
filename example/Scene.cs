using Ixvalin.ComponentModel;

using UnityEngine;

namespace Example
{
    /// <summary>
    /// Builds what the app's scene holds, as the engine would load it: every object under one root,
    /// the serialized references wired, then the root activated so Awake sees them.
    /// </summary>
    public static partial class Scene
    {
        public static GameObject Build()
        {
            var root = new GameObject("App", typeof(RectTransform), typeof(MainViewModel));
            root.SetActive(false);

            Child(root, "Toast", typeof(ToastViewModel));
            Accounts(root);
            Recognition(root);

            root.SetActive(true);
            return root;
        }

        private static GameObject Child(GameObject parent, string name, params System.Type[] components)
        {
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            foreach (var type in components)
            {
                child.AddComponent(type);
            }
            return child;
        }
    }
}
