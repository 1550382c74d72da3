// Stand-in for MaterialDesignThemes.Wpf.SnackbarMessageQueue: queues messages and shows them one at a time on a Snackbar.
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Messages wait in order and each is shown on the <see cref="Snackbar"/> that uses this queue
    /// for the message duration. <see cref="Enqueue(object)"/> may be called from any thread.
    /// </summary>
    public class SnackbarMessageQueue
    {
        private static readonly TimeSpan _defaultMessageDuration = TimeSpan.FromSeconds(3);

        private readonly Queue<object> _pending = new Queue<object>();
        private readonly Dispatcher _dispatcher;
        private readonly DispatcherTimer _timer;
        private Snackbar _snackbar;
        private object _showing;

        public SnackbarMessageQueue()
            : this(_defaultMessageDuration)
        {
        }

        public SnackbarMessageQueue(TimeSpan messageDuration)
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            _timer = new DispatcherTimer(DispatcherPriority.Normal, _dispatcher) { Interval = messageDuration };
            _timer.Tick += TimerOnTick;
        }

        /// <summary>
        /// Queues a message; one equal to a message already shown or waiting is dropped.
        /// </summary>
        public void Enqueue(object content)
        {
            Enqueue(content, false);
        }

        /// <summary>
        /// Queues a message; with <paramref name="neverConsiderForDuplicate"/> it is queued even when
        /// an equal message is already shown or waiting.
        /// </summary>
        public void Enqueue(object content, bool neverConsiderForDuplicate)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            _dispatcher.BeginInvoke(new Action(() =>
            {
                if (!neverConsiderForDuplicate && (Equals(_showing, content) || _pending.Contains(content)))
                {
                    return;
                }

                _pending.Enqueue(content);
                ShowNext();
            }));
        }

        /// <summary>
        /// Called by a <see cref="Snackbar"/> when it takes or leaves this queue.
        /// </summary>
        internal void Pair(Snackbar snackbar)
        {
            if (_snackbar != null && _showing != null)
            {
                _snackbar.Hide();
            }

            _snackbar = snackbar;
            if (_showing != null)
            {
                _snackbar?.Show(_showing);
            }
            else
            {
                ShowNext();
            }
        }

        private void ShowNext()
        {
            if (_snackbar == null || _showing != null || _pending.Count == 0)
            {
                return;
            }

            _showing = _pending.Dequeue();
            _snackbar.Show(_showing);
            _timer.Start();
        }

        private void TimerOnTick(object sender, EventArgs e)
        {
            _timer.Stop();
            _showing = null;
            _snackbar?.Hide();
            ShowNext();
        }
    }
}
