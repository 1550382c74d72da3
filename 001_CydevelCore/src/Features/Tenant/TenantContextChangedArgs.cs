/*
 * Carries the previous and the new tenant context when the current context changes.
 */
using System;
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Features.Tenant
{
    public sealed class TenantContextChangedArgs : EventArgs
    {
        public TenantContextChangedArgs(Maybe<TenantContext> old, Maybe<TenantContext> @new)
        {
            Old = old;
            New = @new;
        }
        public Maybe<TenantContext> Old { get; set; }
        public Maybe<TenantContext> New { get; set; }
    }
}
