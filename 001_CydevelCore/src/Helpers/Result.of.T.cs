namespace Cydevel.Core.Helpers
{
    /// <summary>
    /// A result that carries a value; after a failure Value holds the default of T.
    /// </summary>
    public class Result<T> : Result
    {
        public Result(T value, bool success = true, string error = null) : base(success, error)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
