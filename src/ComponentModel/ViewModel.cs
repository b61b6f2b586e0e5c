using System.ComponentModel;

using Ixvalin.ComponentModel.Configuration;
using Ixvalin.ComponentModel.EventSystem;

using UnityEngine;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// Base class of view models: takes its [Configurable] fields from the settings and registers its
    /// [EventCallback] methods with the event bus while it lives. Views bind to PropertyChanged.
    /// </summary>
    public abstract class ViewModel : MonoBehaviour, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void Awake()
        {
            Settings.Apply(this);
            EventDispatcher.Register(this);
        }

        protected virtual void OnDestroy()
        {
            EventDispatcher.Unregister(this);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    } // ViewModel
} // Ixvalin.ComponentModel
