// Stand-in of the TouchScript touch-input library: plain; the host raises touches itself. Not part of the app.
using UnityEngine;

namespace TouchScript.InputSources
{
    /// <summary>The scene's touch input; disabled, it delivers nothing.</summary>
    public class StandardInput : Behaviour
    { }
}
