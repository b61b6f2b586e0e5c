/*
 * Adds the recognition objects: input handling, the popup view model, an AR camera with cloud
 * recognition, an inactive image-target template, and the CloudReco object wired to the camera and
 * the template. It then builds the TargetTracked overlay, whose parts Part creates by path under
 * the overlay. Part sizes each part and stores its component, or the object itself, in the named
 * field.
 */
using Ixvalin.ComponentModel;
using Ixvalin.ComponentModel.View;

using TouchScript.InputSources;

using UnityEngine;
using UnityEngine.UI;

using Vuforia;

namespace Example
{
    public static partial class Scene
    {
        /// <summary>The AR camera, cloud recognition and the tracked-target overlay.</summary>
        private static void Recognition(GameObject root)
        {
            root.AddComponent<StandardInput>();
            Child(root, "Popup", typeof(PopupViewModel));

            var camera = Child(root, "ARCamera", typeof(Camera), typeof(CloudRecoBehaviour));
            var template = Child(root, "ImageTarget", typeof(ImageTargetBehaviour));
            template.SetActive(false);

            var cloudReco = Child(root, "CloudReco", typeof(CloudReco));
            Wire(cloudReco.GetComponent<CloudRecoViewModel>(), "_cloudReco", camera.GetComponent<CloudRecoBehaviour>());
            Wire(cloudReco.GetComponent<CloudRecoViewModel>(), "_imageTarget", template.GetComponent<ImageTargetBehaviour>());
            var particles = Child(cloudReco, "Particles");
            particles.SetActive(false);
            Wire(cloudReco.GetComponent<CloudReco>(), "_particles", particles);

            var overlay = Page(root, "TargetTracked", typeof(TargetTracked));
            var view = overlay.GetComponent<TargetTracked>();
            Part(view, "_header", "Header", 720, 120, typeof(RectTransform));
            Part(view, "_subHeader", "SubHeader", 720, 80, typeof(RectTransform));
            Part(view, "_albumTitle", "Header/Title", 0, 0, typeof(Text));
            Part(view, "_thumbMenu", "Header/ThumbMenu", 0, 0, null);
            Part(view, "_thumb", "Header/ThumbMenu/Thumb", 0, 0, typeof(RawImage));
            Part(view, "_menu", "Menu", 720, 400, typeof(RectTransform));
            Part(view, "_panel", "Panel", 720, 1280, typeof(CanvasGroup));
            Part(view, "_list", "List", 240, 1280, typeof(RectTransform));
            Part(view, "_group", "List/Group", 0, 0, typeof(LayoutGroup));
            Part(view, "_hint", "List/Hint", 0, 0, typeof(Image));
            Part(view, "_resetMenu", "ResetMenu", 720, 100, typeof(RectTransform));
            Part(view, "_footer", "Footer", 720, 160, typeof(RectTransform));
            Part(view, "_fill", "Footer/Fill", 0, 0, typeof(Image));
            var recording = (Toggle)Part(view, "_recodingToggle", "Footer/Record", 0, 0, typeof(Toggle));
            // The toggle's bool is ignored; each change of value calls ToggleRecordScreen, which
            // takes no argument.
            recording.onValueChanged.AddPersistentListener(delegate(bool on) { view.ToggleRecordScreen(); });
            var bookmark = (Toggle)Part(view, "_bookmarkToggle", "Footer/Bookmark", 0, 0, typeof(Toggle));
            bookmark.onValueChanged.AddPersistentListener(view.BookmarkTarget);
        }

        /// <summary>A part of a view at the path, its component wired into the field (the object if none).</summary>
        private static Object Part(MonoBehaviour view, string field, string path, float width, float height, System.Type type)
        {
            var parent = view.gameObject;
            var names = path.Split('/');
            for (var i = 0; i < names.Length - 1; i++)
            {
                // Every name but the last must already exist under the view. The loop looks each
                // one up by its joined prefix, so for "Header/ThumbMenu/Thumb" it finds "Header"
                // and then "Header/ThumbMenu". This is why Header and ThumbMenu are created before
                // Thumb.
                parent = view.transform.Find(string.Join("/", names, 0, i + 1)).gameObject;
            }
            var part = Child(parent, names[names.Length - 1]);
            ((RectTransform)part.transform).sizeDelta = new Vector2(width, height);
            // With a type, a component already on the part is reused, as the RectTransform from
            // Child is; otherwise one is added. With null, as for _thumbMenu, the GameObject
            // itself is wired. A width and height of 0 leave the part sized 0 by 0.
            Object value = type == null ? (Object)part : part.GetComponent(type) ?? part.AddComponent(type);
            Wire(view, field, value);
            return value;
        }
    }
}
