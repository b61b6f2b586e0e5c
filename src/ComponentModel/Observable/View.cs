using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.ExceptionServices;

using FlexiFramework.Tween;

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
            Context.PropertyChanged -= _handler;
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
            var group = GetComponent<CanvasGroup>();
            group.blocksRaycasts = true;
            if (AlphaTransition == AlphaType.Fade)
            {
                FlexiTween.TweenAlphaTo(group, 1).SetDuration(duration).SetEase(easeType).StartWith(this);
            }
            else
            {
                group.alpha = 1;
            }
        }

        protected virtual void OnHide(float duration, EasingCurve.EaseType easeType)
        {
            var group = GetComponent<CanvasGroup>();
            group.blocksRaycasts = false;
            if (AlphaTransition == AlphaType.Fade)
            {
                FlexiTween.TweenAlphaTo(group, 0).SetDuration(duration).SetEase(easeType).StartWith(this);
            }
            else
            {
                StartCoroutine(DropAlpha(group, duration));
            }
        }

        /// <summary>Holds the alpha until the hiding is over, then drops it at once.</summary>
        private IEnumerator DropAlpha(CanvasGroup group, float delay)
        {
            for (var elapsed = 0f; elapsed < delay; elapsed += Time.deltaTime)
            {
                yield return null;
            }
            group.alpha = 0;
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
            Context.PropertyChanged -= _handler;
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
