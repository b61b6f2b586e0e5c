// Stand-in of the TouchScript touch-input library: plain; the host raises the gestures itself (Tap,
// Transform). Not part of the app.
using System;

using UnityEngine;

namespace TouchScript.InputSources
{
    /// <summary>The scene's touch input.</summary>
    public class StandardInput : Behaviour
    { }
}

namespace TouchScript.Gestures
{
    public class TapGesture : MonoBehaviour
    {
        public int NumberOfTapsRequired = 1;

        public event EventHandler<EventArgs> Tapped;

        /// <summary>The host: the object is tapped the required number of times.</summary>
        public void Tap()
        {
            if (Tapped != null)
            {
                Tapped(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>Drag, pinch and twist, reported as changes of position, scale and angle.</summary>
    public class TransformGesture : MonoBehaviour
    {
        public Vector3 DeltaPosition { get; private set; }
        public float DeltaScale { get; private set; }
        public float DeltaRotation { get; private set; }

        public event EventHandler<EventArgs> Transformed;

        /// <summary>The host: one step of a drag, pinch or twist.</summary>
        public void Transform(Vector3 deltaPosition, float deltaScale, float deltaRotation)
        {
            DeltaPosition = deltaPosition;
            DeltaScale = deltaScale;
            DeltaRotation = deltaRotation;
            if (Transformed != null)
            {
                Transformed(this, EventArgs.Empty);
            }
        }
    }
}
