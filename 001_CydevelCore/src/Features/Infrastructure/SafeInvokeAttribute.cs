using System.Reflection;
using MethodBoundaryAspect.Fody.Attributes;

namespace Cydevel.Core.Features.Infrastructure
{
    /// <summary>
    /// Method-boundary aspect for view models: an exception thrown by a method of the marked class
    /// is handed to that instance's OnSafeInvokeException(MethodExecutionArgs), which reports it
    /// and puts the screen in a safe state. A class without that method is left as it is.
    /// </summary>
    public sealed class SafeInvokeAttribute : OnMethodBoundaryAspect
    {
        private const string _handlerName = "OnSafeInvokeException";

        public override void OnException(MethodExecutionArgs arg)
        {
            var instance = arg?.Instance;
            if (instance == null) return;

            var handler = instance.GetType().GetMethod(_handlerName,
                                                       BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                                                       null,
                                                       new[] { typeof(MethodExecutionArgs) },
                                                       null);
            handler?.Invoke(instance, new object[] { arg });
        }
    }
}
