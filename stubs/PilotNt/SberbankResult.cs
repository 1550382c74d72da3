// Stand-in for PilotNt's operation result: success, the terminal's message and the answer.
namespace PilotNt
{
    public sealed class SberbankResult<T>
    {
        public SberbankResult(bool success, T result, string errorMessage = null)
        {
            Success = success;
            Result = result;
            ErrorMessage = errorMessage ?? string.Empty;
        }

        public bool Success { get; }

        public T Result { get; }

        public string ErrorMessage { get; }
    }
}
