// Stand-in for Atol.Drivers10.Fptr.Fptr: the ATOL driver 10 handle, answering as a connected device that accepts every call.
using System.Collections.Generic;

namespace Atol.Drivers10.Fptr
{
    /// <summary>
    /// One driver handle. Like the driver, each call returns 0 on success and -1 on failure; a
    /// query or channel call fails while the connection is closed, and every call fails once the
    /// handle is destroyed. The device stand-in is always reachable, so <see cref="open"/> succeeds.
    /// </summary>
    public class Fptr
    {
        private const int _ok = 0;
        private const int _error = -1;

        private readonly Dictionary<int, object> _params = new Dictionary<int, object>();
        private string _settings;
        private bool _opened;
        private bool _destroyed;

        /// <summary>
        /// Keeps the connection settings (the driver's JSON); <see cref="open"/> does not read them.
        /// </summary>
        public int setSettings(string settings)
        {
            if (_destroyed)
            {
                return _error;
            }

            _settings = settings;
            return _ok;
        }

        public int open()
        {
            if (_destroyed)
            {
                return _error;
            }

            _opened = true;
            return _ok;
        }

        public int close()
        {
            if (_destroyed)
            {
                return _error;
            }

            _opened = false;
            return _ok;
        }

        public bool isOpened()
        {
            return _opened && !_destroyed;
        }

        /// <summary>
        /// Sets an input parameter of the next method call.
        /// </summary>
        public int setParam(int paramId, uint value)
        {
            if (_destroyed)
            {
                return _error;
            }

            _params[paramId] = value;
            return _ok;
        }

        /// <summary>
        /// Runs the data query the parameters describe; it fails without a parameter (the query type)
        /// or a connection. The parameters are spent by the call, as in the driver.
        /// </summary>
        public int fnQueryData()
        {
            var result = isOpened() && _params.Count > 0 ? _ok : _error;
            _params.Clear();
            return result;
        }

        /// <summary>
        /// Lets the device send its fiscal documents to the fiscal data operator over this connection.
        /// </summary>
        public int enableOfdChannel()
        {
            if (!isOpened())
            {
                return _error;
            }

            return _ok;
        }

        public int destroy()
        {
            _opened = false;
            _destroyed = true;
            return _ok;
        }
    }
}
