/*
 * Lists installed printer names as a new list on each call, read from
 * PrinterSettings.InstalledPrinters; empty when none are installed.
 */
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using Cydevel.Core.Features.Infrastructure;

namespace Cydevel.Wpf.Features.Infrastructure
{
    /// <summary>
    /// The printers installed in Windows.
    /// </summary>
    internal sealed class WpfPrinterService : IPrinterService
    {
        public IReadOnlyList<string> GetPrinterNames()
        {
            return PrinterSettings.InstalledPrinters.Cast<string>().ToList();
        }
    }
}
