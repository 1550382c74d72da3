/*
 * Runs work that produces a Result so that only one run is in flight at a time, concurrent callers
 * share it, a failure allows a later retry and a success is not repeated. DoWork reads and changes
 * the state under an AsyncLock and then awaits the shared task outside the lock, while the
 * continuation attached to that task moves the state to Success or back to Waiting.
 */
using System;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace Cydevel.Core.Helpers
{
    public sealed class FailableWork
    {
        private enum State
        {
            Waiting,
            Running,
            Success
        }

        private State _state;
        private readonly Func<Task<Result>> _workFunc;
        private readonly AsyncLock _workLocker = new AsyncLock();
        private Task<Result> _work;

        public FailableWork(Func<Result> work)
        {
            // The synchronous work is started as a task through Task.Factory.StartNew, so both
            // constructors feed the same task-based path.
            _workFunc = () => Task.Factory.StartNew(work);
        }

        public FailableWork(Func<Task<Result>> work)
        {
            _workFunc = work;
        }

        async public Task<Result> DoWork()
        {
            using (await _workLocker.LockAsync())
            {
                switch (_state)
                {
                    case State.Waiting:
                        // The continuation takes the same lock, so its state update can only land
                        // after this block has set Running and released the lock.
                        _work = _workFunc().OnBoth(async r =>
                        {
                            using (await _workLocker.LockAsync())
                            {
                                _state = r.Success ? State.Success : State.Waiting;
                            }

                            return r;
                        });
                        _state = State.Running;
                        break;
                    // A run is already in flight; the caller falls through and awaits the same
                    // _work task.
                    case State.Running:
                        break;
                    case State.Success:
                        // A fresh Result.Ok() is returned, not the result object of the successful
                        // run.
                        return Result.Ok();
                    default:
                        throw new ArgumentOutOfRangeException("invalid FailableWork State");
                }
            }

            return await _work;
        }
    }
}
