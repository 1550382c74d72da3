// Stand-in for the Fiscal library's Cliche (text printed above and below each receipt).
namespace Fiscal.Data
{
    public sealed class Cliche
    {
        public string Header { get; set; }

        public string Footer { get; set; }

        public static Cliche GetDefaultCliche() => new Cliche { Header = string.Empty, Footer = string.Empty };
    }
}
