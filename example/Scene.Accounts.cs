/*
 * Adds the account objects under the scene root: a child carrying the two account view models, a
 * sign-in popup and a sign-up page. Each page's input fields are wired into its view's serialized
 * fields by name.
 */
using Ixvalin.ComponentModel;
using Ixvalin.ComponentModel.View;

using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scene
    {
        /// <summary>The account views: sign-in popup and sign-up page.</summary>
        private static void Accounts(GameObject root)
        {
            Child(root, "Account", typeof(AccountViewModel), typeof(AccountInfoViewModel));

            var popup = Page(root, "SignInPopup", typeof(SignInPopup));
            Wire(popup.GetComponent<SignInPopup>(), "_account", Child(popup, "Account", typeof(InputField)).GetComponent<InputField>());
            Wire(popup.GetComponent<SignInPopup>(), "_password", Child(popup, "Password", typeof(InputField)).GetComponent<InputField>());

            var page = Page(root, "SignUp", typeof(SignUp));
            var signUp = page.GetComponent<SignUp>();
            // Each child is named after its field without the leading underscore, so "_userName"
            // wires the child "userName".
            foreach (var field in new[] { "_userName", "_email", "_password", "_confirmPassword" })
            {
                Wire(signUp, field, Child(page, field.Substring(1), typeof(InputField)).GetComponent<InputField>());
            }
            var back = Child(page, "Back", typeof(Button)).GetComponent<Button>();
            // A persistent listener on Back hides the page, and the same button is also wired into
            // _back.
            back.onClick.AddPersistentListener(signUp.Hide);
            Wire(signUp, "_back", back);
        }

        /// <summary>A full-screen view object, hidden until shown.</summary>
        private static GameObject Page(GameObject root, string name, System.Type view)
        {
            var page = Child(root, name, view);
            ((RectTransform)page.transform).sizeDelta = new Vector2(720, 1280);
            page.GetComponent<CanvasGroup>().alpha = 0;
            return page;
        }
    }
}
