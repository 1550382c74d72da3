using System;
using Scale1CConnector;

namespace Cydevel.Core.Features.Infrastructure
{
    /// <summary>
    /// Reads the scale through one connection, opened on the first reading and again after a
    /// reading that lost it. Readings are taken one at a time.
    /// </summary>
    public sealed class Scale1CService : IScale1CService, IDisposable
    {
        private readonly ScaleConnector _connector = new ScaleConnector();
        private readonly object _locker = new object();

        public double Weight
        {
            get
            {
                lock (_locker)
                {
                    if (!_connector.IsConnected && !_connector.Connect())
                    {
                        return ScaleConnector.NoConnection;
                    }

                    return _connector.GetWeight();
                }
            }
        }

        public void Dispose()
        {
            lock (_locker)
            {
                _connector.Dispose();
            }
        }
    }
}
