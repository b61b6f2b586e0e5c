using Ixvalin.ComponentModel.Observable;
using Ixvalin.ComponentModel.View;

using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scene
    {
        /// <summary>The bookmark list page: its Content, the list in it, the placeholder row and the button that opens the Content.</summary>
        private static void Bookmarks(GameObject root)
        {
            var page = Page(root, "BookmarkList", typeof(BookmarkList));
            var view = page.GetComponent<BookmarkList>();
            var content = Child(page, "Content", typeof(Content));
            Wire(view, "_content", content.GetComponent<Content>());
            Wire(view, "_list", Child(content, "List", typeof(LayoutGroup)).GetComponent<LayoutGroup>());
            Wire(view, "_placeholderPrefab", Resources.Load<GameObject>("Views/BookmarkPlaceholder"));
            Child(page, "Open", typeof(Button)).GetComponent<Button>().onClick.AddPersistentListener(content.GetComponent<Content>().Show);
        }
    }
}
