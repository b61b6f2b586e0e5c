using System;

namespace Ixvalin.ComponentModel.EventSystem
{
    /// <summary>
    /// Marks a view model method that receives one event or command value, or every value of an enum
    /// type. The method takes nothing, the data or the EventArgs, and may return IEnumerator to run as a
    /// coroutine of its view model.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class EventCallbackAttribute : Attribute
    {
        public EventCallbackAttribute(object value)
        {
            Value = value;
        }

        /// <summary>An enum value, or an enum Type for all of its values.</summary>
        public object Value { get; private set; }
    } // EventCallbackAttribute

    /// <summary>Marks a view model as one that raises events of T.</summary>
    public interface IEventSource<T>
    { }

    /// <summary>Marks a view model as one that receives commands of T.</summary>
    public interface ICommander<T>
    { }
} // Ixvalin.ComponentModel.EventSystem
