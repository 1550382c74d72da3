using System;

namespace Cydevel.Core.Helpers
{
    /// <summary>
    /// Runs start at once and end on Dispose, so a using block can show a busy state for its
    /// duration: end runs even when the block is left by an exception. A second Dispose does
    /// nothing.
    /// </summary>
    public sealed class Block : IDisposable
    {
        private Action _end;

        public Block(Action start, Action end)
        {
            if (start == null) throw new ArgumentNullException(nameof(start));
            _end = end ?? throw new ArgumentNullException(nameof(end));

            start();
        }

        public void Dispose()
        {
            System.Threading.Interlocked.Exchange(ref _end, null)?.Invoke();
        }
    }
}
