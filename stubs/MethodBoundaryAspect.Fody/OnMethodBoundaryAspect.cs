// Stand-in for MethodBoundaryAspect.Fody's aspect base class; the MethodBoundaryAspect.Fody weaver is not served by any registry, so aspects are declared but not woven.
using System;

namespace MethodBoundaryAspect.Fody.Attributes
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property, AllowMultiple = true)]
    public abstract class OnMethodBoundaryAspect : Attribute
    {
        public virtual void OnEntry(MethodExecutionArgs arg)
        {
        }

        public virtual void OnExit(MethodExecutionArgs arg)
        {
        }

        public virtual void OnException(MethodExecutionArgs arg)
        {
        }
    }
}
