/*
 * Adds an object to a Disposable and returns the same object, so creation and registration fit
 * into one chained expression.
 */
using System;

namespace Cydevel.Core.Helpers.Mvvm
{
    public static class DisposableExtensions
    {
        public static T AttachTo<T>(this T @this, Disposable disposable)
                where T : IDisposable
        {
            disposable.Add(@this);
            return @this;
        }
    }
}
