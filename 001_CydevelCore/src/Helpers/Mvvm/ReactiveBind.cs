/*
 * Two-way binding whose view side is an IObservable instead of an event pair. The constructor
 * subscribes a private Observer to the view observable, whose OnNext forwards into
 * BindBase.OnViewChanged, and then pushes the bound property once to the view on the UI thread.
 * View-model notifications arrive through NotifyPropertyChangedBind, and Unbind drops that
 * subscription and then disposes the observable one.
 */
using System;
using System.ComponentModel;

namespace Cydevel.Core.Helpers.Mvvm
{
    internal sealed class ReactiveBind<TViewChangedArgs> : NotifyPropertyChangedBind<TViewChangedArgs>
    {
        private readonly Action<PropertyChangedEventArgs> _updateViewFromProperty;
        private readonly Action<TViewChangedArgs> _updatePropertyFromView;
        private readonly RunOnUiThread _runOnUiThread;
        private readonly IObservable<TViewChangedArgs> _viewChangedObservable;
        /// <summary>
        /// The only handle for detaching from the view observable; Unbind disposes it.
        /// </summary>
        private readonly IDisposable _viewChangedSubscription;

        public ReactiveBind(string propertyName,
                            Action<PropertyChangedEventArgs> updateViewFromProperty,
                            Action<TViewChangedArgs> updatePropertyFromView,
                            INotifyPropertyChanged notifyPropertyChanged,
                            IObservable<TViewChangedArgs> viewChangedObservable,
                            RunOnUiThread runOnUiThread,
                            bool handleEmptyPropertyName = true)
            : base(propertyName, notifyPropertyChanged, handleEmptyPropertyName)
        {
            if (runOnUiThread == null)
            {
                throw new ArgumentNullException(nameof(runOnUiThread));
            }

            _viewChangedObservable = viewChangedObservable;
            _updateViewFromProperty = updateViewFromProperty;
            _updatePropertyFromView = updatePropertyFromView;
            _runOnUiThread = runOnUiThread;
            // View values are applied on whatever thread the observable raises them on; only the
            // view update is sent through the UI-thread delegate.
            _viewChangedSubscription = _viewChangedObservable.Subscribe(new Observer(this));
            // Initial sync from view-model to view, the same as in MvvmBindBase.
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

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

        public override void Unbind()
        {
            base.Unbind();
            _viewChangedSubscription.Dispose();
        }

        private sealed class Observer : IObserver<TViewChangedArgs>
        {
            private ReactiveBind<TViewChangedArgs> _outer;

            public Observer(ReactiveBind<TViewChangedArgs> outer)
            {
                _outer = outer;
            }

            /// <summary>
            /// Completion and errors from the view observable are ignored, and the binding stays
            /// attached until Unbind.
            /// </summary>
            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }

            public void OnNext(TViewChangedArgs value)
            {
                _outer.OnViewChanged(value);
            }
        }
    }
}
