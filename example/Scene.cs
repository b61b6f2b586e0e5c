using System.Reflection;

using Ixvalin.ComponentModel;
using Ixvalin.ComponentModel.View;

using UnityEngine;
using UnityEngine.UI;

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

            var toast = Child(root, "Toast", typeof(Toast));
            toast.GetComponent<CanvasGroup>().alpha = 0;
            Wire(toast.GetComponent<Toast>(), "_text", Child(toast, "Text", typeof(Text)).GetComponent<Text>());
            Accounts(root);
            Recognition(root);
            Bookmarks(root);
            Comments(root);

            root.SetActive(true);
            return root;
        }

        /// <summary>Sets a serialized field, as the editor's wiring does.</summary>
        private static void Wire(object target, string field, object value)
        {
            var type = target.GetType();
            var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            while (info == null)
            {
                type = type.BaseType;
                info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            info.SetValue(target, value);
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
