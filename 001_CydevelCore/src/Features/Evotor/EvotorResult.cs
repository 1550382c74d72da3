namespace Cydevel.Core.Features.Evotor
{
    /// <summary>
    /// What the Evotor terminal answered: either a value or the terminal's error text. A
    /// terminal that could not be reached is reported by the outer Result instead.
    /// </summary>
    public sealed class EvotorResult<T>
    {
        private EvotorResult(bool success, T value, string error)
        {
            Success = success;
            Value = value;
            Error = error;
        }

        public bool Success { get; }

        public T Value { get; }

        public string Error { get; }

        public static EvotorResult<T> Ok(T value) => new EvotorResult<T>(true, value, null);

        public static EvotorResult<T> Fail(string error) => new EvotorResult<T>(false, default, error);
    }
}
