/*
 * Lets one thread pause others: setting IsPause to true takes and holds a monitor lock on _token,
 * and other threads calling MakePauseIfNeed block until it is set back to false. Monitor locks
 * belong to a thread, so IsPause must be cleared on the thread that set it.
 */
using System.Threading;

namespace Cydevel.Core.Helpers
{
    public class PauseToken
    {
        private readonly object _token = new object();
        private bool _isPause;
        public bool IsPause
        {
            get { return _isPause; }
            set
            {
                if (_isPause == value) return;
                _isPause = value;
                if (_isPause)
                {
                    Monitor.Enter(_token);
                }
                else
                {
                    Monitor.Exit(_token);
                }
            }
        }

        public void MakePauseIfNeed()
        {
            // The empty body only waits for a held lock to be released; the pausing thread itself
            // passes, as Monitor is reentrant.
            lock (_token)
            {
            }
        }
    }
}
