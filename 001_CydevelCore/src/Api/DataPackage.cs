using System;
using Newtonsoft.Json;

namespace Cydevel.Core.Api
{
    /// <summary>
    /// A server answer without data: a result code and an optional message.
    /// </summary>
    public class DataPackage<TCode>
    {
        public TCode Code { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Set on the client when a global handler (forced logout, department switch) has already
        /// reacted to this answer; never sent over the wire.
        /// </summary>
        [JsonIgnore]
        public bool ErrorHandled { get; set; }

        public DataPackage<TNewCode> Convert<TNewCode>(Func<TCode, TNewCode> convertCode)
        {
            if (convertCode == null)
                throw new ArgumentNullException(nameof(convertCode));

            return new DataPackage<TNewCode>
            {
                Code = convertCode(Code),
                Message = Message,
                ErrorHandled = ErrorHandled
            };
        }
    }

    /// <summary>
    /// A server answer with data: the code and message plus the response itself.
    /// </summary>
    public class DataPackage<TCode, T> : DataPackage<TCode>
    {
        public T Response { get; set; }

        public DataPackage<TNewCode, TNew> Convert<TNewCode, TNew>(Func<TCode, TNewCode> convertCode, TNew response)
        {
            if (convertCode == null)
                throw new ArgumentNullException(nameof(convertCode));

            return new DataPackage<TNewCode, TNew>
            {
                Code = convertCode(Code),
                Message = Message,
                ErrorHandled = ErrorHandled,
                Response = response
            };
        }

        public DataPackage<TNewCode, TNew> Convert<TNewCode, TNew>(Func<TCode, TNewCode> convertCode, Func<T, TNew> convertResponse)
        {
            if (convertResponse == null)
                throw new ArgumentNullException(nameof(convertResponse));

            return Convert(convertCode, convertResponse(Response));
        }
    }
}
