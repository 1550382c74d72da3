/*
 * Two concrete bindings that attach to a view event through caller-supplied subscribe and
 * unsubscribe delegates: one for plain EventHandler events and one for
 * EventHandler<TViewChangedArgs>. Each passes its arguments on to MvvmBindBase, whose constructor
 * calls SubscribeToView and whose Unbind calls UnsubscribeFromView, and both methods hand the same
 * ViewValueChangedHandler method to those delegates. A null delegate just skips that step, which
 * is how Bind.ReadOnlyProperty builds a binding with no view event at all.
 */
using System;
using System.ComponentModel;

namespace Cydevel.Core.Helpers.Mvvm
{
    internal sealed class MvvmBind : MvvmBindBase<EventHandler, EventArgs>
    {
        public MvvmBind(string propertyName,
                        Action<PropertyChangedEventArgs> updateViewFromProperty,
                        Action<EventArgs> updatePropertyFromView,
                        INotifyPropertyChanged notifyPropertyChanged,
                        Action<EventHandler> subscribeToView,
                        Action<EventHandler> unSubscribeFromView,
                        RunOnUiThread runOnUiThread,
                        bool handleEmptyPropertyName = true)
            : base(propertyName, updateViewFromProperty, updatePropertyFromView,
                   notifyPropertyChanged, subscribeToView, unSubscribeFromView,
                   runOnUiThread, handleEmptyPropertyName)
        {
        }

        protected override void SubscribeToView(Action<EventHandler> subscribeToView)
        {
            subscribeToView?.Invoke(ViewValueChangedHandler);
        }

        /// <summary>
        /// Removal works even though a new delegate instance is created here, because delegates
        /// compare equal when their target and method match the ones added in SubscribeToView.
        /// </summary>
        protected override void UnsubscribeFromView(Action<EventHandler> unsubscribeToView)
        {
            unsubscribeToView?.Invoke(ViewValueChangedHandler);
        }
    }

    /// <summary>
    /// ViewValueChangedHandler has the signature (object, TViewChangedArgs), so it converts to
    /// EventHandler&lt;TViewChangedArgs&gt; and typed view events feed straight into OnViewChanged.
    /// </summary>
    internal sealed class MvvmBind<TViewChangedArgs> : MvvmBindBase<EventHandler<TViewChangedArgs>, TViewChangedArgs>
        where TViewChangedArgs : EventArgs
    {
        public MvvmBind(string propertyName,
                        Action<PropertyChangedEventArgs> updateViewFromProperty,
                        Action<TViewChangedArgs> updatePropertyFromView,
                        INotifyPropertyChanged notifyPropertyChanged,
                        Action<EventHandler<TViewChangedArgs>> subscribeToView,
                        Action<EventHandler<TViewChangedArgs>> unSubscribeFromView,
                        RunOnUiThread runOnUiThread,
                        bool handleEmptyPropertyName = true)
            : base(propertyName, updateViewFromProperty, updatePropertyFromView,
                   notifyPropertyChanged, subscribeToView, unSubscribeFromView,
                   runOnUiThread, handleEmptyPropertyName)
        {
        }

        protected override void SubscribeToView(Action<EventHandler<TViewChangedArgs>> subscribeToView)
        {
            subscribeToView?.Invoke(ViewValueChangedHandler);
        }

        protected override void UnsubscribeFromView(Action<EventHandler<TViewChangedArgs>> unsubscribeToView)
        {
            unsubscribeToView?.Invoke(ViewValueChangedHandler);
        }
    }
}
