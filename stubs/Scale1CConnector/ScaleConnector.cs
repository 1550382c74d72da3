// Stand-in for the Scale1CConnector device library: a scale that reports the weight it was given.
using System;

namespace Scale1CConnector
{
    /// <summary>
    /// One connection to the scale. The scale itself is shared by every connection of the
    /// process: PutWeight places a weight on it, and each connected reader then reads that weight.
    /// Failed readings are negative codes.
    /// </summary>
    public sealed class ScaleConnector : IDisposable
    {
        /// <summary>
        /// Reading without a connection.
        /// </summary>
        public const double NoConnection = -1;

        /// <summary>
        /// The weight has not settled yet; reading again may succeed.
        /// </summary>
        public const double UnstableWeight = -9;

        private static readonly object _scaleLocker = new object();
        private static double _placedWeight;
        private static bool _placedWeightStable = true;
        private static bool _available = true;

        private bool _connected;

        /// <summary>
        /// Puts a weight in kilograms on the scale; an unstable weight reads as UnstableWeight.
        /// </summary>
        public static void PutWeight(double weight, bool stable = true)
        {
            if (weight < 0)
                throw new ArgumentOutOfRangeException(nameof(weight));
            lock (_scaleLocker)
            {
                _placedWeight = weight;
                _placedWeightStable = stable;
            }
        }

        /// <summary>
        /// Switches the scale on or off; an unavailable scale refuses connections and drops the
        /// open ones at their next reading.
        /// </summary>
        public static void SetAvailable(bool available)
        {
            lock (_scaleLocker)
            {
                _available = available;
            }
        }

        public bool IsConnected => _connected;

        /// <summary>
        /// True when the scale answered.
        /// </summary>
        public bool Connect()
        {
            lock (_scaleLocker)
            {
                _connected = _available;
                return _connected;
            }
        }

        public void Disconnect()
        {
            _connected = false;
        }

        /// <summary>
        /// The weight on the scale in kilograms, or a negative code.
        /// </summary>
        public double GetWeight()
        {
            lock (_scaleLocker)
            {
                if (!_connected || !_available)
                {
                    _connected = false;
                    return NoConnection;
                }

                return _placedWeightStable ? _placedWeight : UnstableWeight;
            }
        }

        public void Dispose()
        {
            Disconnect();
        }
    }
}
