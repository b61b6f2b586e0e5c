/*
 * Routes enum values to view model methods marked with EventCallback. Register scans a view
 * model's own and inherited methods and files each one under every value its attributes name.
 * SendCommand delivers at once on the caller's stack, while QueueEvent appends to a list that a
 * Pump component, created on first queue, drains in its Update. Deliver picks the arguments from
 * the method's parameters and starts any returned IEnumerator on the receiving view model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

using UnityEngine;

namespace Ixvalin.ComponentModel.EventSystem
{
    /// <summary>
    /// The one event bus. Commands are delivered at once; events are queued and delivered in order once a
    /// frame by a dispatcher object the bus creates for itself.
    /// </summary>
    public static class EventDispatcher
    {
        private sealed class Callback
        {
            public ViewModel Target;
            public MethodInfo Method;
        }

        private sealed class Pump : MonoBehaviour
        {
            private void Update()
            {
                // The queue is copied and cleared before delivery, so events queued by receivers
                // during this loop wait for the next Update.
                var items = _queue.ToArray();
                _queue.Clear();
                foreach (var args in items)
                {
                    try
                    {
                        Deliver(args);
                    }
                    catch (Exception e)
                    {
                        // An exception is logged for its own event only, and the remaining events
                        // are still delivered.
                        Debug.LogException(e);
                    }
                }
            }

            private void OnDestroy()
            {
                _queue.Clear();
            }
        }

        private static readonly Dictionary<object, List<Callback>> _callbacks = new Dictionary<object, List<Callback>>();
        private static readonly List<EventArgs> _queue = new List<EventArgs>();
        private static Pump _pump;

        public static void QueueEvent<T>(object sender, T e) where T : struct, Enum
        {
            QueueEvent(sender, e, null);
        }

        public static void QueueEvent<T>(object sender, T e, object data) where T : struct, Enum
        {
            // Unity's null check also treats a destroyed pump as missing, so a new one is created
            // after the old object is destroyed.
            if (!_pump)
            {
                _pump = new GameObject("EventDispatcher").AddComponent<Pump>();
            }
            _queue.Add(new EventArgs(sender, e, data));
        }

        public static void SendCommand<T>(object sender, T command) where T : struct, Enum
        {
            SendCommand(sender, command, null);
        }

        public static void SendCommand<T>(object sender, T command, object data) where T : struct, Enum
        {
            Deliver(new EventArgs(sender, command, data));
        }

        internal static void Register(ViewModel target)
        {
            // The walk stops at ViewModel, so methods declared on ViewModel itself are not
            // registered; DeclaredOnly keeps an inherited method from being found twice.
            for (var type = target.GetType(); type != typeof(ViewModel); type = type.BaseType)
            {
                foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    foreach (EventCallbackAttribute attribute in method.GetCustomAttributes(typeof(EventCallbackAttribute), false))
                    {
                        var enumType = attribute.Value as Type;
                        // A Type expands to every value of that enum, so
                        // [EventCallback(typeof(ApplicationError))] files the method under all
                        // thirteen errors.
                        var values = enumType != null ? (IEnumerable)Enum.GetValues(enumType) : new[] { attribute.Value };
                        foreach (var value in values)
                        {
                            List<Callback> list;
                            if (!_callbacks.TryGetValue(value, out list))
                            {
                                list = new List<Callback>();
                                _callbacks[value] = list;
                            }
                            list.Add(new Callback { Target = target, Method = method });
                        }
                    }
                }
            }
        }

        internal static void Unregister(ViewModel target)
        {
            foreach (var list in _callbacks.Values)
            {
                list.RemoveAll(delegate(Callback callback) { return ReferenceEquals(callback.Target, target); });
            }
        }

        /// <summary>Calls each receiver; an exception reaches the sender.</summary>
        private static void Deliver(EventArgs args)
        {
            List<Callback> list;
            if (!_callbacks.TryGetValue(args.Event, out list))
            {
                return;
            }
            // The copy keeps registrations made during delivery from disturbing this loop;
            // destroyed targets are skipped by Unity's null check.
            foreach (var callback in list.ToArray())
            {
                if (!callback.Target)
                {
                    continue;
                }
                var parameters = callback.Method.GetParameters();
                object[] arguments = null;
                if (parameters.Length == 1)
                {
                    // A method with no parameters gets no arguments. A single EventArgs parameter
                    // receives the whole args, and any other single parameter receives Data.
                    arguments = new[] { parameters[0].ParameterType == typeof(EventArgs) ? args : args.Data };
                }
                object result;
                try
                {
                    result = callback.Method.Invoke(callback.Target, arguments);
                }
                catch (TargetInvocationException e)
                {
                    // Rethrowing the inner exception drops the reflection wrapper, so the
                    // receiver's own exception and stack reach SendCommand's caller or the pump.
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
                var routine = result as IEnumerator;
                if (routine != null)
                {
                    callback.Target.StartCoroutine(routine);
                }
            }
        }
    } // EventDispatcher
} // Ixvalin.ComponentModel.EventSystem
