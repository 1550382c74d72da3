using System;
using System.ComponentModel;

namespace Cydevel.Core.Helpers.Mvvm
{
    /// <summary>
    /// Provide dynamic (runtime) subscriptions based on property changed notifications
    /// from view-model to view and vice versa with safe unsubscriptions.
    /// </summary>
    public static class Bind
    {
        /// <summary>
        /// Collects the bindings and subscriptions for one screen into a single Disposable, so
        /// disposing it tears them all down. Each method returns the builder for chaining.
        /// </summary>
        public class Builder
        {
            private readonly Disposable _disposable;
            private readonly INotifyPropertyChanged _notifyPropertyChanged;
            private readonly RunOnUiThread _runOnUiThread;

            public Builder(INotifyPropertyChanged notifyPropertyChanged,
                           Disposable disposable,
                           RunOnUiThread runOnUiThread)
            {
                // All three are required here because every bind and subscription below uses them.
                _disposable = disposable ?? throw new ArgumentNullException(nameof(disposable));
                _notifyPropertyChanged = notifyPropertyChanged
                    ?? throw new ArgumentNullException(nameof(notifyPropertyChanged));
                _runOnUiThread = runOnUiThread ?? throw new ArgumentNullException(nameof(runOnUiThread));
            }

            /// <summary>
            /// Variant for generic view events. The handler is passed to subscribeToView now and to
            /// unSubscribeFromView when the Disposable is disposed. The view is also refreshed from
            /// the property once at bind time.
            /// </summary>
            public Builder TwoWay<TEventArgs>(string propertyName,
                                              Action<PropertyChangedEventArgs> updateViewFromProperty,
                                              Action<TEventArgs> updatePropertyFromView,
                                              Action<EventHandler<TEventArgs>> subscribeToView,
                                              Action<EventHandler<TEventArgs>> unSubscribeFromView,
                                              bool handleEmptyPropertyName = true)
                where TEventArgs : EventArgs
            {
                // With handleEmptyPropertyName true, a PropertyChanged with a null or blank name
                // also refreshes the view. By the INotifyPropertyChanged convention such a name
                // means all properties changed.
                Bind.TwoWay(propertyName,
                       updateViewFromProperty,
                       updatePropertyFromView,
                       _notifyPropertyChanged,
                       subscribeToView,
                       unSubscribeFromView,
                       _runOnUiThread,
                       handleEmptyPropertyName)
                   .AttachTo(_disposable);
                return this;
            }

            /// <summary>
            /// Variant for an observable view. The view stream is subscribed immediately and its
            /// subscription is disposed on unbind. Unlike the overload above, TEventArgs has no
            /// EventArgs constraint.
            /// </summary>
            public Builder TwoWay<TEventArgs>(string propertyName,
                                              Action<PropertyChangedEventArgs> updateViewFromProperty,
                                              Action<TEventArgs> updatePropertyFromView,
                                              IObservable<TEventArgs> viewChangedObservable,
                                              bool handleEmptyPropertyName = true)
            {
                Bind.TwoWay(propertyName,
                       updateViewFromProperty,
                       updatePropertyFromView,
                       _notifyPropertyChanged,
                       viewChangedObservable,
                       _runOnUiThread,
                       handleEmptyPropertyName)
                    .AttachTo(_disposable);
                return this;
            }

            /// <summary>
            /// Same as the generic variant, for views that raise plain EventHandler events.
            /// </summary>
            public Builder TwoWay(string propertyName,
                                  Action<PropertyChangedEventArgs> updateViewFromProperty,
                                  Action<EventArgs> updatePropertyFromView,
                                  Action<EventHandler> subscribeToView,
                                  Action<EventHandler> unSubscribeFromView,
                                  bool handleEmptyPropertyName = true)
            {
                Bind.TwoWay(propertyName,
                       updateViewFromProperty,
                       updatePropertyFromView,
                       _notifyPropertyChanged,
                       subscribeToView,
                       unSubscribeFromView,
                       _runOnUiThread,
                       handleEmptyPropertyName)
                    .AttachTo(_disposable);
                return this;
            }

            /// <summary>
            /// One way only: property changes update the view, and no view event is subscribed.
            /// </summary>
            public Builder ReadOnlyProperty(string propertyName,
                                            Action<PropertyChangedEventArgs> updateViewFromProperty,
                                            bool handleEmptyPropertyName = true)
            {
                Bind.ReadOnlyProperty(propertyName,
                                 updateViewFromProperty,
                                 _notifyPropertyChanged,
                                 _runOnUiThread,
                                 handleEmptyPropertyName)
                    .AttachTo(_disposable);
                return this;
            }

            /// <summary>
            /// Every value is handed to runOnUiThread before it reaches the observer, not delivered
            /// on the raising thread.
            /// </summary>
            public Builder Subscribe<T>(IObservable<T> observable, Action<T> observer)
            {
                // Attached to the Disposable, so it ends together with the screen's bindings.
                observable.Subscribe(value => _runOnUiThread(() => observer(value)))
                          .AttachTo(_disposable);
                return this;
            }

            /// <summary>
            /// The request's value is ignored. A ViewRequest replays the last request raised while
            /// it had no subscribers, so a request made before the screen subscribed still reaches
            /// this observer once.
            /// </summary>
            public Builder Subscribe(ViewRequest observable, Action observer)
            {
                observable.Subscribe(value => _runOnUiThread(observer))
                          .AttachTo(_disposable);
                return this;
            }
        }

        /// <summary>
        /// Shorthand for the Builder constructor; the same null checks apply.
        /// </summary>
        public static Builder CreateBuilder(INotifyPropertyChanged notifyPropertyChanged,
                                            Disposable disposable,
                                            RunOnUiThread runOnUiThread)
        {
            return new Builder(notifyPropertyChanged, disposable, runOnUiThread);
        }

        /// <summary>
        /// Create and return an instance of Bind object suitable for property value changes
        /// from view model to view and for updating property value on which the view-model is bound.
        /// </summary>
        /// <param name="propertyName">Property name to be bound. Could not be null or whitespace</param>
        /// <param name="updateViewFromProperty">Method used for updating view by property value changes from view-model.
        /// Could be null</param>
        /// <param name="updatePropertyFromView">Method used for updating view-model proeprty value form view changes.
        /// Could be null</param>
        /// <param name="notifyPropertyChanged">View-model instance. Could not be null</param>
        /// <param name="subscribeToView">Delegate used for subscribing to view changed event.
        /// Could be null</param>
        /// <param name="unSubscribeFromView">Delegate used for unsubscribing from view changed event.
        /// Could be null</param>
        /// <param name="runOnUiThread">Delegate used for running view based actions on UI thread.
        /// Should not be null</param>
        /// <param name="handleEmptyPropertyName">Indicate that empty (or white space) value
        /// passed in PropertyChangedEventArgs should be processed as property name bind. </param>
        /// <returns></returns>
        public static IBind TwoWay(string propertyName,
                                   Action<PropertyChangedEventArgs> updateViewFromProperty,
                                   Action<EventArgs> updatePropertyFromView,
                                   INotifyPropertyChanged notifyPropertyChanged,
                                   Action<EventHandler> subscribeToView,
                                   Action<EventHandler> unSubscribeFromView,
                                   RunOnUiThread runOnUiThread,
                                   bool handleEmptyPropertyName = true)
        {
            // The returned bind is already live. It listens to the view-model, has called
            // subscribeToView and has pushed the current property value to the view. Dispose it,
            // or attach it to a Disposable, to detach both sides.
            return new MvvmBind(propertyName, updateViewFromProperty, updatePropertyFromView,
                                notifyPropertyChanged, subscribeToView, unSubscribeFromView,
                                runOnUiThread, handleEmptyPropertyName);
        }

        /// <summary>
        /// Create and return an instance of Bind object suitable for property value changes
        /// from view model to view and for updating property value on which the view-model is bound.
        /// </summary>
        /// <typeparam name="TEventArgs">Type of event generated on view value changes
        /// for updating view-model property value</typeparam>
        /// <param name="propertyName">Property name to be bound. Could not be null or whitespace</param>
        /// <param name="updateViewFromProperty">Method used for updating view by property value changes from view-model.
        /// Could be null</param>
        /// <param name="updatePropertyFromView">Method used for updating view-model proeprty value form view changes.
        /// Could be null</param>
        /// <param name="notifyPropertyChanged">View-model instance. Could not be null</param>
        /// <param name="subscribeToView">Delegate used for subscribing to view changed event.
        /// Could be null</param>
        /// <param name="unSubscribeFromView">Delegate used for unsubscribing from view changed event.
        /// Could be null</param>
        /// <param name="runOnUiThread">Delegate used for running view based actions on UI thread.
        /// Should not be null</param>
        /// <param name="handleEmptyPropertyName">Indicate that empty (or white space) value
        /// passed in PropertyChangedEventArgs should be processed as property name bind. </param>
        /// <returns></returns>
        public static IBind TwoWay<TEventArgs>(string propertyName,
                                               Action<PropertyChangedEventArgs> updateViewFromProperty,
                                               Action<TEventArgs> updatePropertyFromView,
                                               INotifyPropertyChanged notifyPropertyChanged,
                                               Action<EventHandler<TEventArgs>> subscribeToView,
                                               Action<EventHandler<TEventArgs>> unSubscribeFromView,
                                               RunOnUiThread runOnUiThread,
                                               bool handleEmptyPropertyName = true)
            where TEventArgs : EventArgs
        {
            // Same as the non-generic overload, for view events that carry TEventArgs. One handler
            // method is used for both subscribe and unsubscribe, so the removal matches the
            // earlier addition.
            return new MvvmBind<TEventArgs>(propertyName, updateViewFromProperty, updatePropertyFromView,
                                            notifyPropertyChanged, subscribeToView, unSubscribeFromView,
                                            runOnUiThread, handleEmptyPropertyName);
        }

        /// <summary>
        /// Create and return an instance of Bind object suitable for property value changes
        /// from view model to view and for updating property value on which the view-model is bound.
        /// </summary>
        /// <typeparam name="TEventArgs">Type of event generated on view value changes
        /// for updating view-model property value</typeparam>
        /// <param name="propertyName">Property name to be bound. Could not be null or whitespace</param>
        /// <param name="updateViewFromProperty">Method used for updating view by property value changes from view-model.
        /// Could be null</param>
        /// <param name="updatePropertyFromView">Method used for updating view-model proeprty value form view changes.
        /// Could be null</param>
        /// <param name="notifyPropertyChanged">View-model instance. Could not be null</param>
        /// <param name="viewChangedObservable">Observable used for subscribing to view changed event.
        /// Could not be null</param>
        /// <param name="runOnUiThread">Delegate used for running view based actions on UI thread
        /// Could not be null</param>
        /// <param name="handleEmptyPropertyName">Indicate that empty (or white space) value
        /// passed in PropertyChangedEventArgs should be processed as property name bind. </param>
        /// <returns></returns>
        public static IBind TwoWay<TEventArgs>(string propertyName,
                                               Action<PropertyChangedEventArgs> updateViewFromProperty,
                                               Action<TEventArgs> updatePropertyFromView,
                                               INotifyPropertyChanged notifyPropertyChanged,
                                               IObservable<TEventArgs> viewChangedObservable,
                                               RunOnUiThread runOnUiThread,
                                               bool handleEmptyPropertyName = true)
        {
            // The view stream is subscribed in the constructor, so viewChangedObservable must
            // accept subscriptions at bind time. Disposing the bind disposes that subscription.
            return new ReactiveBind<TEventArgs>(propertyName, updateViewFromProperty, updatePropertyFromView,
                                                notifyPropertyChanged, viewChangedObservable,
                                                runOnUiThread, handleEmptyPropertyName);
        }

        /// <summary>
        /// Create and return an instance of Bind object suitable for property value changes
        /// from view model to view.
        /// </summary>
        /// <param name="propertyName">Property name to be bound. Could not be null or whitespace</param>
        /// <param name="updateViewFromProperty">Method used for updating view by property value changes from view-model.
        /// Could be null</param>
        /// <param name="notifyPropertyChanged">View-model instance. Could not be null</param>
        /// <param name="runOnUiThread">Delegate used for running view based actions on UI thread
        /// Could not be null</param>
        /// <param name="handleEmptyPropertyName">Indicate that empty (or white space) value
        /// passed in PropertyChangedEventArgs should be processed as property name bind. </param>
        /// <returns></returns>
        public static IBind ReadOnlyProperty(string propertyName,
                                             Action<PropertyChangedEventArgs> updateViewFromProperty,
                                             INotifyPropertyChanged notifyPropertyChanged,
                                             RunOnUiThread runOnUiThread,
                                             bool handleEmptyPropertyName = true)
        {
            // Null view delegates leave only the view-model-to-view direction. The view still
            // receives the current value once at bind time.
            return new MvvmBind(propertyName, updateViewFromProperty, updatePropertyFromView: null,
                                notifyPropertyChanged, subscribeToView: null, unSubscribeFromView: null,
                                runOnUiThread: runOnUiThread, handleEmptyPropertyName: handleEmptyPropertyName);
        }

        
    }
}
