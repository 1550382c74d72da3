/*
 * Connects a binding to one view-model property: the constructor subscribes to PropertyChanged,
 * matching notifications are forwarded to BindBase.OnPropertyChanged, and Unbind unsubscribes
 * again.
 */
using System;
using System.ComponentModel;

namespace Cydevel.Core.Helpers.Mvvm
{
    internal abstract class NotifyPropertyChangedBind<TViewChangedArgs> : BindBase<PropertyChangedEventArgs, TViewChangedArgs>
    {
        private readonly string _propertyName;
        private readonly INotifyPropertyChanged _notifyPropertyChanged;
        private readonly bool _handleEmptyPropertyName;

        protected NotifyPropertyChangedBind(string propertyName,
                                            INotifyPropertyChanged notifyPropertyChanged,
                                            bool handleEmptyPropertyName = true)
        {
            if (notifyPropertyChanged == null)
            {
                throw new ArgumentNullException(nameof(notifyPropertyChanged));
            }

            _propertyName = propertyName;
            _notifyPropertyChanged = notifyPropertyChanged;
            _handleEmptyPropertyName = handleEmptyPropertyName;
            notifyPropertyChanged.PropertyChanged += ViewModelOnPropertyChanged;
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Because && binds tighter than ||, a notification passes when its name equals the
            // bound name, or when it is null or whitespace and handleEmptyPropertyName is true,
            // the usual signal that all properties changed.
            if (_handleEmptyPropertyName && string.IsNullOrWhiteSpace(propertyChangedEventArgs.PropertyName)
                || _propertyName == propertyChangedEventArgs.PropertyName)
            {
                OnPropertyChanged(propertyChangedEventArgs);
            }
        }

        /// <summary>
        /// Subclasses that also hold a view subscription override this method and call it first.
        /// </summary>
        public override void Unbind()
        {
            _notifyPropertyChanged.PropertyChanged -= ViewModelOnPropertyChanged;
        }
    }
}
