/*
 * Implements two-way binding over delegate-based view events on top of NotifyPropertyChangedBind.
 * Construction subscribes to the view-model in the base constructor, then to the view, then pushes
 * the current property value once to the view through the UI-thread delegate. View events reach
 * OnViewChanged through ViewValueChangedHandler, and matching PropertyChanged notifications reach
 * UpdateViewFromProperty. Null update delegates are accepted and skipped, so either direction can
 * be left out.
 */
using System;
using System.ComponentModel;

namespace Cydevel.Core.Helpers.Mvvm
{
    /// <summary>
    /// Provides an infrastructure for two-way data-binding (MVVM binding) which supports
    /// view and view-model disposable.
    /// </summary>
    /// <typeparam name="TViewChangedHandler">Target binding handler type.</typeparam>
    /// <typeparam name="TViewChangedArgs">View value changed event arguments type.</typeparam>
    internal abstract class MvvmBindBase<TViewChangedHandler, TViewChangedArgs> : NotifyPropertyChangedBind<TViewChangedArgs>
        where TViewChangedArgs : EventArgs
    {
        private readonly Action<PropertyChangedEventArgs> _updateViewFromProperty;
        private readonly Action<TViewChangedArgs> _updatePropertyFromView;
        /// <summary>
        /// Kept so that Unbind can detach the same handler SubscribeToView attached; the subscribe
        /// delegate itself is not retained after construction.
        /// </summary>
        private readonly Action<TViewChangedHandler> _unSubscribeFromView;
        private readonly RunOnUiThread _runOnUiThread;

        protected MvvmBindBase(string propertyName,
                               Action<PropertyChangedEventArgs> updateViewFromProperty,
                               Action<TViewChangedArgs> updatePropertyFromView,
                               INotifyPropertyChanged notifyPropertyChanged,
                               Action<TViewChangedHandler> subscribeToView,
                               Action<TViewChangedHandler> unSubscribeFromView,
                               RunOnUiThread runOnUiThread,
                               bool handleEmptyPropertyName = true)
            : base(propertyName, notifyPropertyChanged, handleEmptyPropertyName)
        {
            if (runOnUiThread == null)
            {
                throw new ArgumentNullException(nameof(runOnUiThread));
            }

            _updateViewFromProperty = updateViewFromProperty;
            _updatePropertyFromView = updatePropertyFromView;
            _unSubscribeFromView = unSubscribeFromView;
            _runOnUiThread = runOnUiThread;

            SubscribeToView(subscribeToView);
            // Initial sync: a notification for the bound name sends the current view-model value
            // to the view before any change happens, so, for example, an input shows the
            // property's starting text.
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void ViewValueChangedHandler(object sender, TViewChangedArgs eventArgs)
        {
            OnViewChanged(eventArgs);
        }

        protected abstract void SubscribeToView(Action<TViewChangedHandler> subscribeToView);

        protected abstract void UnsubscribeFromView(Action<TViewChangedHandler> unsubscribeToView);

        protected override void UpdatePropertyFromView(TViewChangedArgs args)
        {
            _updatePropertyFromView?.Invoke(args);
        }

        protected override void UpdateViewFromProperty(PropertyChangedEventArgs args)
        {
            _updateViewFromProperty?.Invoke(args);
        }

        protected override void RunOnUiThread(Action action)
        {
            _runOnUiThread?.Invoke(action);
        }

        /// <summary>
        /// The view-model subscription is dropped first and the view handler second, after which
        /// neither side can trigger the other.
        /// </summary>
        public override void Unbind()
        {
            base.Unbind();
            UnsubscribeFromView(_unSubscribeFromView);
        }
    }
}
