/*
 * Collects disposables and releases them together: Dispose disposes each one in the order it was
 * added, then empties the list, so a repeated Dispose does nothing and the instance can be filled
 * again.
 */
using System;
using System.Collections.Generic;

namespace Cydevel.Core.Helpers.Mvvm
{
    public sealed class Disposable : IDisposable
    {
        private readonly List<IDisposable> _disposables = new List<IDisposable>();

        public void Add(IDisposable disposable)
        {
            _disposables.Add(disposable);
        }

        public void Dispose()
        {
            foreach (IDisposable disposable in _disposables)
            {
                disposable.Dispose();
            }

            _disposables.Clear();
        }
    }
}
