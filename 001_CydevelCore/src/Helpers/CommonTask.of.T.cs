using System;
using System.Threading.Tasks;

namespace Cydevel.Core.Helpers
{
    /// <summary>
    /// Joins concurrent callers: while a run is in progress StartOrGetTask returns that run's task,
    /// so every caller gets the same result; once it has finished, the next call starts a new run.
    /// </summary>
    public sealed class CommonTask<T>
    {
        private readonly Func<Task<T>> _taskFactory;
        private readonly object _locker = new object();
        private Task<T> _task;

        public CommonTask(Func<Task<T>> taskFactory)
        {
            _taskFactory = taskFactory ?? throw new ArgumentNullException(nameof(taskFactory));
        }

        public Task<T> StartOrGetTask()
        {
            lock (_locker)
            {
                if (_task == null || _task.IsCompleted)
                    _task = _taskFactory();

                return _task;
            }
        }
    }
}
