using System;

namespace Cydevel.Core.Features.Infrastructure
{
    /// <summary>
    /// Marks the method that receives the exceptions of a class's aspect-guarded methods. The
    /// method takes one MethodExecutionArgs; SafeInvokeAttribute calls it by its name,
    /// OnSafeInvokeException.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    public sealed class OnExceptionAspectAttribute : Attribute
    {
    }
}
