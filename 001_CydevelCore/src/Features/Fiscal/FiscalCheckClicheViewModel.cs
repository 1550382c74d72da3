using System;
using Cydevel.Core.Helpers.Mvvm;
using Fiscal.Data;

namespace Cydevel.Core.Features.Fiscal
{
    /// <summary>
    /// Edits the receipt cliche: the text printed above and below every receipt.
    /// </summary>
    public sealed class FiscalCheckClicheViewModel : NotifyObject
    {
        private readonly ICydevelFiscalService _cydevelFiscalService;
        private string _header;
        private string _footer;

        public FiscalCheckClicheViewModel(ICydevelFiscalService cydevelFiscalService)
        {
            _cydevelFiscalService = cydevelFiscalService ?? throw new ArgumentNullException(nameof(cydevelFiscalService));
        }

        public string Header
        {
            get => _header;
            set => Set(ref _header, value);
        }

        public string Footer
        {
            get => _footer;
            set => Set(ref _footer, value);
        }

        /// <summary>
        /// Loads the saved cliche into the fields.
        /// </summary>
        public void StartCommand()
        {
            var cliche = _cydevelFiscalService.Cliche ?? Cliche.GetDefaultCliche();
            Header = cliche.Header;
            Footer = cliche.Footer;
        }

        /// <summary>
        /// Drops the edits that were not applied.
        /// </summary>
        public void StopCommand()
        {
            Header = null;
            Footer = null;
        }

        public void ApplyCommand()
            => _cydevelFiscalService.Cliche = new Cliche { Header = Header ?? string.Empty, Footer = Footer ?? string.Empty };
    }
}
