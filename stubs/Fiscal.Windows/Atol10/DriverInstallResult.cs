// Stand-in for the result of Fiscal.Atol10.Windows.WindowsAtolConfigurator's driver installs.
namespace Fiscal.Atol10.Windows
{
    /// <summary>
    /// Whether a driver install succeeded, and the error text when it did not.
    /// </summary>
    public sealed class DriverInstallResult
    {
        public DriverInstallResult(bool isOk, string error)
        {
            IsOk = isOk;
            Error = error ?? string.Empty;
        }

        public bool IsOk { get; }

        public string Error { get; }
    }
}
