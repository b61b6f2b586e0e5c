// Stand-in of the Unity engine (UnityEngine.UI and UnityEngine.Events): UI components as plain data
// holders, events with persistent (editor-wired) listeners. Not part of the app.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public enum UnityEventCallState
    {
        Off,
        RuntimeOnly,
    }

    public abstract class UnityEventBase
    {
        private readonly List<System.Delegate> _persistent = new List<System.Delegate>();
        private readonly List<UnityEventCallState> _states = new List<UnityEventCallState>();

        public int GetPersistentEventCount()
        {
            return _persistent.Count;
        }

        public void SetPersistentListenerState(int index, UnityEventCallState state)
        {
            _states[index] = state;
        }

        /// <summary>Stand-in only: what wiring a listener in the editor does.</summary>
        protected void AddPersistent(System.Delegate call)
        {
            _persistent.Add(call);
            _states.Add(UnityEventCallState.RuntimeOnly);
        }

        protected void InvokeAll(params object[] args)
        {
            for (var i = 0; i < _persistent.Count; i++)
            {
                if (_states[i] != UnityEventCallState.Off)
                {
                    _persistent[i].DynamicInvoke(args);
                }
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddPersistentListener(UnityAction call)
        {
            AddPersistent(call);
        }

        public void Invoke()
        {
            InvokeAll();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddPersistentListener(UnityAction<T0> call)
        {
            AddPersistent(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokeAll(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        public Color color = new Color(1, 1, 1, 1);
        private Material _material;

        public Material material
        {
            // With no material set, this creates and keeps a new material for each graphic, unlike
            // Unity, which returns the shared default UI material.
            get { return _material ?? (_material = new Material(null)); }
            set { _material = value; }
        }
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
        public int fontSize = 14;
    }

    public class Image : Graphic
    {
        public float fillAmount = 1f;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class InputField : MonoBehaviour
    {
        public string text = string.Empty;
    }

    public class Toggle : MonoBehaviour
    {
        public class ToggleEvent : UnityEvent<bool>
        { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        private bool _isOn;

        /// <summary>A change invokes onValueChanged.</summary>
        public bool isOn
        {
            get
            {
                return _isOn;
            }
            set
            {
                if (_isOn == value)
                {
                    return;
                }
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent
        { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class LayoutGroup : MonoBehaviour
    { }

    public class AspectRatioFitter : MonoBehaviour
    {
        public float aspectRatio = 1f;
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>A pointer's press and current screen positions; the host raises drags with it.</summary>
    public class PointerEventData
    {
        /// <summary>
        /// Unity's PointerEventData is built with an EventSystem argument and has properties; here
        /// it has a parameterless constructor and plain fields.
        /// </summary>
        public Vector2 pressPosition;
        public Vector2 position;
    }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}
