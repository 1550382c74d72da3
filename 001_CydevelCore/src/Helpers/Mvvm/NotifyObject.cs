/*
 * Base for view-models that raise PropertyChanged. Set writes a backing field and raises the event
 * only when the value differs, taking the property name from the calling member. The nested
 * ReactiveProperty caches a computed value and listens to this object's own PropertyChanged: when
 * one of its listed source properties changes, it discards the cache and raises a change for its
 * own name, so derived properties follow their inputs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Cydevel.Core.Helpers.Mvvm
{
    public class NotifyObject : INotifyPropertyChanged
    {
        protected bool Set<T>(ref T propertyBackField, T newValue,
                               [CallerMemberName] string propertyName = null)
        {
            // Uses the type's default equality; an equal value returns false and raises nothing,
            // so setting the same value again causes no view update.
            if (EqualityComparer<T>.Default.Equals(propertyBackField, newValue))
            {
                return false;
            }

            propertyBackField = newValue;
            OnPropertyChanged(propertyName);
            return true;
        }

        public sealed class ReactiveProperty<T> : IDisposable
        {
            private readonly NotifyObject _notifyObject;
            private readonly string[] _observableProperties;
            private readonly string _selfProperty;
            private readonly Func<T> _getValueFunc;

            /// <summary>
            /// Replaced rather than cleared on each reset, so the getter runs again only on the
            /// first read of Value after a reset.
            /// </summary>
            private Lazy<T> _value;

            public ReactiveProperty(NotifyObject notifyObject, string selfProperty, Func<T> getValueFunc, params string[] observableProperties)
            {
                _notifyObject = notifyObject ?? throw new ArgumentNullException(nameof(notifyObject));
                _selfProperty = selfProperty;
                _getValueFunc = getValueFunc;
                _observableProperties = observableProperties;

                notifyObject.PropertyChanged += NotifyObjectOnPropertyChanged;
                ResetValue();
            }

            private void ResetValue()
            {
                _value = new Lazy<T>(_getValueFunc);
            }

            private void NotifyObjectOnPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Example: with sources "First" and "Last", a Set on First raises "First", which
                // lands here, resets the cache and raises the self name, and the next Value read
                // recomputes.
                if (_observableProperties.Contains(e.PropertyName))
                {
                    ResetValue();
                    _notifyObject.OnPropertyChanged(_selfProperty);
                }
            }

            public T Value => _value.Value;

            public void Dispose()
            {
                // Detaches from the owner's event; until this runs, the owner's event holds a
                // reference to this instance.
                _notifyObject.PropertyChanged -= NotifyObjectOnPropertyChanged;
            }
        }

        protected ReactiveProperty<T> CreateReactiveProperty<T>(string selfProperty, Func<T> getValueFunc, params string[] observableProperties)
        {
            return new ReactiveProperty<T>(this, selfProperty, getValueFunc, observableProperties);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
