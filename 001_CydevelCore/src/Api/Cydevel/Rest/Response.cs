/*
 * Holds an HTTP reply's status, message and typed body; IsSuccess is true only for 2xx codes.
 */
namespace Cydevel.Core.Api.Cydevel.Rest
{
    public sealed class Response<T>
    {
        public DataPackageCode StatusCode { get; set; }

        public string Message { get; set; }

        public T Body { get; set; }

        public bool IsSuccess => (int)StatusCode >= 200 && (int)StatusCode < 300;
    }
}
