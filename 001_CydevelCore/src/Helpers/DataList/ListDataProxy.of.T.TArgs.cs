/*
 * Lets a proxy follow a source whose change event is an EventHandler of TArgs. The base calls
 * SubscribeSource when the first listener arrives and UnsubscribeSource when the last one leaves.
 * The overrides replace the base's own source hookup and pass one stored handler, which turns each
 * source event into a Reset.
 */
using System;
using System.Collections.Generic;

namespace Cydevel.Core.Helpers.DataList
{
    /// <summary>
    /// A ListDataProxy whose source announces changes through an EventHandler of TArgs.
    /// </summary>
    public sealed class ListDataProxy<T, TArgs> : ListDataProxy<T>
    {
        private readonly Action<EventHandler<TArgs>> _subscribe;
        private readonly Action<EventHandler<TArgs>> _unsubscribe;
        private readonly EventHandler<TArgs> _sourceHandler;

        public ListDataProxy(Func<IReadOnlyList<T>> getList,
                             Action<EventHandler<TArgs>> subscribe,
                             Action<EventHandler<TArgs>> unsubscribe)
            : base(getList)
        {
            _subscribe = subscribe;
            _unsubscribe = unsubscribe;
            // Kept in a field so that unsubscribe gets the same delegate that subscribe got.
            _sourceHandler = (sender, args) => OnSourceEvent();
        }

        protected override void SubscribeSource() => _subscribe?.Invoke(_sourceHandler);

        protected override void UnsubscribeSource() => _unsubscribe?.Invoke(_sourceHandler);
    }
}
