// Stand-in for the Fiscal library's call result (a code and a device description).
namespace Fiscal
{
    public class FiscalResult
    {
        public FiscalResult(ResultCode code, string description = null)
        {
            Code = code;
            Description = description ?? string.Empty;
        }

        public ResultCode Code { get; }

        public string Description { get; }

        public static FiscalResult Ok(string description = null) => new FiscalResult(ResultCode.Ok, description);

        public static FiscalResult Error(string description) => new FiscalResult(ResultCode.Error, description);
    }

    public sealed class FiscalResult<T> : FiscalResult
    {
        public FiscalResult(ResultCode code, T value, string description = null)
            : base(code, description)
        {
            Value = value;
        }

        public T Value { get; }

        public static FiscalResult<T> Ok(T value) => new FiscalResult<T>(ResultCode.Ok, value);

        public new static FiscalResult<T> Error(string description) => new FiscalResult<T>(ResultCode.Error, default, description);
    }
}
