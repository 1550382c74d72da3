namespace Cydevel.Core.Helpers
{
    /// <summary>
    /// Outcome of an operation: a success, or a failure with an error message. A failure may carry
    /// a null Error when the error was already handled and nothing more should be shown.
    /// </summary>
    public class Result
    {
        protected Result(bool success, string error)
        {
            Success = success;
            Error = error;
        }

        public bool Success { get; }

        public bool Failure => !Success;

        public string Error { get; }

        public static Result Ok() => new Result(true, null);

        public static Result Fail(string error) => new Result(false, error);

        public static Result<T> Ok<T>(T value) => new Result<T>(value, true, null);

        public static Result<T> Fail<T>(string error) => new Result<T>(default(T), false, error);

        /// <summary>
        /// Keeps the success flag and error of this result and carries the given value.
        /// </summary>
        public Result<TValue> ChangeValue<TValue>(TValue value) => new Result<TValue>(value, Success, Error);
    }
}
