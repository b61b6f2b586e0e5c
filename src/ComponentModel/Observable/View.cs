using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.ExceptionServices;


using UnityEngine;
using UnityEngine.EventSystems;

namespace Ixvalin.ComponentModel.Observable
{
    /// <summary>
    /// Marks a view method called when the named property of its view model changes; one returning
    /// IEnumerator runs as a coroutine of the view.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class PropertyChangedCallbackAttribute : Attribute
    {
        public PropertyChangedCallbackAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; private set; }
    } // PropertyChangedCallbackAttribute

    /// <summary>
    /// Binds a view to the view model on its object: its [PropertyChangedCallback] methods run on each
    /// change after the view wakes, not at bind time.
    /// </summary>
    internal static class Binding
    {
        internal static T Find<T>(MonoBehaviour view, ref T context) where T : ViewModel
        {
            if (!context)
            {
                context = view.GetComponent<T>();
            }
            return context;
        }

        internal static PropertyChangedEventHandler Bind(MonoBehaviour view, ViewModel context)
        {
            var callbacks = new Dictionary<string, List<MethodInfo>>();
            for (var type = view.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    foreach (PropertyChangedCallbackAttribute attribute in method.GetCustomAttributes(typeof(PropertyChangedCallbackAttribute), false))
                    {
                        List<MethodInfo> list;
                        if (!callbacks.TryGetValue(attribute.PropertyName, out list))
                        {
                            list = new List<MethodInfo>();
                            callbacks[attribute.PropertyName] = list;
                        }
                        list.Add(method);
                    }
                }
            }
            PropertyChangedEventHandler handler = delegate(object sender, PropertyChangedEventArgs e)
            {
                List<MethodInfo> list;
                if (!view || !callbacks.TryGetValue(e.PropertyName, out list))
                {
                    return;
                }
                foreach (var method in list)
                {
                    try
                    {
                        var routine = method.Invoke(view, null) as IEnumerator;
                        if (routine != null)
                        {
                            view.StartCoroutine(routine);
                        }
                    }
                    catch (TargetInvocationException error)
                    {
                        ExceptionDispatchInfo.Capture(error.InnerException).Throw();
                    }
                }
            };
            context.PropertyChanged += handler;
            return handler;
        }

        /// <summary>A horizontal drag long enough to count; inBoundary when it began on the rect.</summary>
        internal static void Swipe(RectTransform rect, PointerEventData data, Action<bool, bool> onSwipe)
        {
            const float MinDistance = 50f;
            var distance = data.position.x - data.pressPosition.x;
            if (Math.Abs(distance) < MinDistance)
            {
                return;
            }
            var local = new Vector2(data.pressPosition.x - rect.anchoredPosition.x, data.pressPosition.y - rect.anchoredPosition.y);
            onSwipe(rect.rect.Contains(local), distance > 0);
        }
    } // Binding

    /// <summary>A view bound to the view model T on the same object.</summary>
    public abstract class View<T> : MonoBehaviour where T : ViewModel
    {
        private T _context;
        private PropertyChangedEventHandler _handler;

        public T Context
        {
            get { return Binding.Find(this, ref _context); }
        }

        protected virtual void Awake()
        {
            _handler = Binding.Bind(this, Context);
        }

        protected virtual void OnDestroy()
        {
            _context.PropertyChanged -= _handler;
        }
    } // View

    /// <summary>
    /// A view that shows and hides itself with the serialized durations and eases; the base handles the
    /// CanvasGroup as AlphaTransition says, subclasses add their own movement.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class UIView : MonoBehaviour
    {
        public enum AlphaType
        {
            /// <summary>The alpha fades over the duration.</summary>
            Fade,
            /// <summary>The alpha is 1 before showing, 0 once hiding is over.</summary>
            DirectBeforeShowDirectAfterHide,
        }

        [SerializeField]
        protected float showDuration = 0.3f;
        [SerializeField]
        protected float hideDuration = 0.3f;
        [SerializeField]
        protected EasingCurve.EaseType showEase = EasingCurve.EaseType.QuadOut;
        [SerializeField]
        protected EasingCurve.EaseType hideEase = EasingCurve.EaseType.QuadIn;

        private float _alphaTarget = -1;
        private float _alphaSpeed;
        private float _alphaDelay;

        public RectTransform RectTransform
        {
            get { return transform as RectTransform; }
        }

        protected virtual AlphaType AlphaTransition
        {
            get { return AlphaType.Fade; }
        }

        public void Show()
        {
            OnShow(showDuration, showEase);
        }

        public void Hide()
        {
            OnHide(hideDuration, hideEase);
        }

        protected virtual void OnShow(float duration, EasingCurve.EaseType easeType)
        {
            GetComponent<CanvasGroup>().blocksRaycasts = true;
            Fade(1, AlphaTransition == AlphaType.Fade ? duration : 0, 0);
        }

        protected virtual void OnHide(float duration, EasingCurve.EaseType easeType)
        {
            GetComponent<CanvasGroup>().blocksRaycasts = false;
            if (AlphaTransition == AlphaType.Fade)
            {
                Fade(0, duration, 0);
            }
            else
            {
                Fade(0, 0, duration);
            }
        }

        /// <summary>
        /// Moves the alpha to the target over the duration after the delay, frame by frame in Update, so
        /// a subclass stopping its coroutines leaves it running.
        /// </summary>
        private void Fade(float target, float duration, float delay)
        {
            _alphaTarget = target;
            _alphaSpeed = duration > 0 ? 1 / duration : float.PositiveInfinity;
            _alphaDelay = delay;
            Update();
        }

        private void Update()
        {
            if (_alphaTarget < 0)
            {
                return;
            }
            if (_alphaDelay > 0)
            {
                _alphaDelay -= Time.deltaTime;
                return;
            }
            var group = GetComponent<CanvasGroup>();
            var step = _alphaSpeed * Time.deltaTime;
            group.alpha = Math.Abs(_alphaTarget - group.alpha) <= step ? _alphaTarget : group.alpha + Math.Sign(_alphaTarget - group.alpha) * step;
            if (group.alpha == _alphaTarget)
            {
                _alphaTarget = -1;
            }
        }
    } // UIView

    /// <summary>A UIView bound to the view model T on the same object.</summary>
    public abstract class UIView<T> : UIView where T : ViewModel
    {
        private T _context;
        private PropertyChangedEventHandler _handler;

        public T Context
        {
            get { return Binding.Find(this, ref _context); }
        }

        protected virtual void Awake()
        {
            _handler = Binding.Bind(this, Context);
        }

        protected virtual void OnDestroy()
        {
            _context.PropertyChanged -= _handler;
        }
    } // UIView

    /// <summary>A UIView bound to T that turns one horizontal drag into OnSwipe.</summary>
    public abstract class UISwipeView<T> : UIView<T>, IEndDragHandler where T : ViewModel
    {
        public void OnEndDrag(PointerEventData eventData)
        {
            Binding.Swipe(RectTransform, eventData, OnSwipe);
        }

        protected abstract void OnSwipe(bool inBoundary, bool right);
    } // UISwipeView

    /// <summary>A plain panel that shows and hides.</summary>
    public class Content : UIView
    { }
} // Ixvalin.ComponentModel.Observable

namespace Ixvalin.ComponentModel.View
{
    using Ixvalin.ComponentModel.Observable;

    /// <summary>A UIView that turns one horizontal drag into OnSwipe.</summary>
    public abstract class UISwipeView : UIView, IEndDragHandler
    {
        public void OnEndDrag(PointerEventData eventData)
        {
            Binding.Swipe(RectTransform, eventData, OnSwipe);
        }

        protected abstract void OnSwipe(bool inBoundary, bool right);
    } // UISwipeView
} // Ixvalin.ComponentModel.View
