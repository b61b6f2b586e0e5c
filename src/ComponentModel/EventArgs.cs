using System;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// An event or command as the bus delivers it: which one, who sent it and its data.
    /// </summary>
    public class EventArgs : System.EventArgs
    {
        public EventArgs(object sender, Enum underlyingEvent, object data)
        {
            Event = underlyingEvent;
            Data = data;
        }

        public Enum Event { get; private set; }

        public object Data { get; private set; }

        public T GetUnderlyingEvent<T>()
        {
            return (T)(object)Event;
        }
    } // EventArgs

    /// <summary>
    /// The data of ApplicationEvent.ApplicationErrorRaised.
    /// </summary>
    public sealed class ErrorContext
    {
        public ErrorContext(ApplicationError error) : this(error, null)
        { }

        public ErrorContext(ApplicationError error, object data)
        {
            Error = error;
            Data = data;
        }

        public ApplicationError Error { get; private set; }

        public object Data { get; private set; }
    } // ErrorContext

    /// <summary>
    /// The data of ApplicationCommand.ShowPopup: the message and the button's caption.
    /// </summary>
    public sealed class PopupContext
    {
        public PopupContext(string message, string button)
        {
            Message = message;
            Button = button;
        }

        public string Message { get; private set; }

        public string Button { get; private set; }
    } // PopupContext
} // Ixvalin.ComponentModel
