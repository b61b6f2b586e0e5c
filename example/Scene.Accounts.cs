using UnityEngine;

namespace Example
{
    public static partial class Scene
    {
        /// <summary>The account views: sign-in popup and sign-up page.</summary>
        private static void Accounts(GameObject root)
        { }
    }
}
