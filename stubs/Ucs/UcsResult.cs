// Stand-in for Ucs's UcsResult<T>: success, the terminal's message and the answer.
namespace Ucs
{
    public sealed class UcsResult<T>
    {
        public UcsResult(bool success, T result, string data = null)
        {
            Success = success;
            Result = result;
            Data = data ?? string.Empty;
        }

        public bool Success { get; }

        public T Result { get; }

        /// <summary>
        /// The terminal's message, such as the reason for a refusal.
        /// </summary>
        public string Data { get; }
    }
}
