/*
 * Adds the comments page under the root and wires its list, input field, count text and cover
 * image into the Comments view's fields; the cover child also gets an AspectRatioFitter.
 */
using Ixvalin.ComponentModel.View;

using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scene
    {
        /// <summary>The comments page of the current image: list, input, count and cover.</summary>
        private static void Comments(GameObject root)
        {
            var page = Page(root, "Comments", typeof(Comments));
            var view = page.GetComponent<Comments>();
            Wire(view, "_list", Child(page, "List", typeof(LayoutGroup)).GetComponent<LayoutGroup>());
            Wire(view, "_input", Child(page, "Input", typeof(InputField)).GetComponent<InputField>());
            Wire(view, "_count", Child(page, "Count", typeof(Text)).GetComponent<Text>());
            Wire(view, "_image", Child(page, "Cover", typeof(RawImage), typeof(AspectRatioFitter)).GetComponent<RawImage>());
        }
    }
}
