/*
 * Shared core of every binding: it routes view changes and view-model property changes to abstract
 * update methods and keeps either side from echoing back into the other. One _updatingMode flag
 * records which direction is in progress, and a change that arrives from the opposite side while
 * it is set is dropped. View changes are applied at once on the calling thread, while property
 * changes are handed to RunOnUiThread. Subclasses supply the two updates, the thread hop and
 * Unbind, which Dispose calls once.
 */
using System;

namespace Cydevel.Core.Helpers.Mvvm
{
    internal abstract class BindBase<TPropertyChangedArgs, TViewChangedArgs> : IBind
    {
        private enum UpdatingMode
        {
            None,
            UpdatePropertyFromView,
            UpdateViewFromProperty
        }

        private bool _disposed;
        private UpdatingMode _updatingMode;

        protected void OnViewChanged(TViewChangedArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // Example: setting a text box from the view-model raises the box's changed event, and
            // this check drops that event so the value is not written back to the property.
            if (_updatingMode == UpdatingMode.UpdateViewFromProperty)
            {
                return;
            }

            _updatingMode = UpdatingMode.UpdatePropertyFromView;

            try
            {
                UpdatePropertyFromView(args);
            }
            finally
            {
                _updatingMode = UpdatingMode.None;
            }
        }

        protected void OnPropertyChanged(TPropertyChangedArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // Only the view update goes through RunOnUiThread, and the flag is tested inside the
            // action, so it reflects the state at the moment the action actually runs.
            RunOnUiThread(() =>
            {
                if (_updatingMode == UpdatingMode.UpdatePropertyFromView)
                {
                    return;
                }

                _updatingMode = UpdatingMode.UpdateViewFromProperty;

                try
                {
                    UpdateViewFromProperty(args);
                }
                finally
                {
                    _updatingMode = UpdatingMode.None;
                }
            });
        }

        protected abstract void UpdatePropertyFromView(TViewChangedArgs args);

        protected abstract void UpdateViewFromProperty(TPropertyChangedArgs args);

        protected abstract void RunOnUiThread(Action action);

        public void Dispose()
        {
            // Makes Dispose idempotent, so Unbind runs at most once through this path.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            Unbind();
        }

        public abstract void Unbind();
    }
}
