using System;
using System.Collections.Generic;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.Sale.ViewModels.Item
{
    /// <summary>
    /// Вьюшка для сканирования кода маркировки
    /// </summary>
    public class ScanMarkingCodeViewModel : NotifyObject
    {
        /// <summary>
        /// Название товара
        /// </summary>
        private string _productName;

        /// <summary>
        /// отдает ошибку - 
        /// </summary>
        private string _errorName;

        /// <summary>
        /// Запрос для сканирования нескольких кодов
        /// </summary>
        private ComponentMarkingCodesRequest _multipleRequest;

        /// <summary>
        /// Считанные ранее коды
        /// </summary>
        List<string> _multipleCodes = new List<string>();

      /// <summary>
      /// Закрыть вьюшку запросом
      /// </summary>
        public ViewRequest<string> CloseRequest { get; } = new ViewRequest<string>();

        /// <summary>
        /// Закрыть вьюшку запросом
        /// </summary>
        public ViewRequest<List<string>> CloseMultipleRequest { get; } = new ViewRequest<List<string>>();

        /// <summary>
        /// Fiscal service that delivers scanned barcodes. Required: the constructor throws on null.
        /// </summary>
        private ICydevelFiscalService _cydevelFiscalService;
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="cydevelFiscalService">ФС</param>
        /// <exception cref="ArgumentNullException"></exception>
        public ScanMarkingCodeViewModel(ICydevelFiscalService cydevelFiscalService)
        {
            _cydevelFiscalService = cydevelFiscalService ?? throw new ArgumentNullException(nameof(cydevelFiscalService));
        }

        /// <summary>
        /// Подписаться на сканирование штрихкодов
        /// </summary>
        public void StartCommand()
        {
            // Registers with the marking-code priority, so this view competes with other barcode
            // handlers by that order. StopCommand must follow, or scans keep arriving after the
            // view is gone.
            _cydevelFiscalService.AddBarcodeScannedHandler(CydevelFiscalServiceOnBarcodeScanned, FiscalBarcodeHandlerPriority.MarkingCodeScanning);
        }

        /// <summary>
        /// Отписаться от сканирования штрихкодов
        /// </summary>
        public void StopCommand()
        {
            _cydevelFiscalService.RemoveBarcodeScannedHandler(CydevelFiscalServiceOnBarcodeScanned);
        }

        /// <summary>
        /// Сканирование кода маркировки
        /// </summary>
        private void CydevelFiscalServiceOnBarcodeScanned(object sender, BarcodeArgs barcodeScannedArgs)
        {
            // An earlier handler already consumed this scan, so it must not be treated as a
            // marking code too.
            if (barcodeScannedArgs.Handled)
            {
                return;
            }

            // Claimed before validation, so even a wrong code is not passed on to lower-priority
            // handlers while this view is open.
            barcodeScannedArgs.Handled = true;

            // A missing barcode or value reaches the check as null.
            MarkingCodeScanned(barcodeScannedArgs.Barcode?.BarcodeValue?.Value);
        }

        /// <summary>
        /// Создать команду
        /// </summary>
        /// <param name="productName">Имя товара</param>
        public void CreateCommand(string productName)
        {
            ProductName = productName;
        }

        /// <summary>
        /// Создать команду
        /// <param name="request">Запрос на сканирование нескольких кодов</param>
        /// </summary>
        public void CreateCommand(ComponentMarkingCodesRequest request)
        {
            // A non-null request switches the view into multi-code mode for the rest of its life.
            _multipleRequest = request;

            // Example: Amount 3 and Title "Cup" give "3 x Cup".
            ProductName = string.Format("{0} x {1}", request.Amount, request.Title);
        }

        /// <summary>
        /// Код был прочитан
        /// </summary>
        private void MarkingCodeScanned(string code)
        {
            // Only DataMatrix codes are accepted. Anything else leaves the view open with an
            // error.
            if (!BarcodeParser.IsDataMatrixCode(code))
            {
                ErrorName = "Нужен код маркировки, отсканирован неверный код.";
                return;
            }

            if (_multipleRequest != null)
            {
                // Every unit needs its own code, so a repeated scan is rejected and not counted.
                if (_multipleCodes.Contains(code))
                {
                    ErrorName = "Этот товар уже добавлен. Отсканируйте следующий.";
                    return;
                }

                // The error is cleared only after a new, distinct code is accepted.
                ErrorName = "";

                _multipleCodes.Add(code);

                // Closes exactly when the number of distinct codes reaches the requested amount.
                // For example, with Amount 3 the third unique scan closes the view.
                if (_multipleCodes.Count == _multipleRequest.Amount)
                {
                    CloseMultipleRequest.OnNext(_multipleCodes);
                }
            }
            else
            {
                // In single mode the first valid code closes the view at once.
                CloseRequest.OnNext(code);
            }
        }

        /// <summary>
        /// На ОК
        /// </summary>
        public void OkClickedCommand()
        {
            // OK without a full set closes with an empty list, and in single mode with an empty
            // string. Callers must read empty as "no codes given".
            if (_multipleRequest != null)
            {
                CloseMultipleRequest.OnNext(new List<string>());
                return;
            }

            CloseRequest.OnNext(string.Empty);
        }

        /// <summary>
        /// Отдает текст, который говорит, что нужно сканировать код маркировки
        /// </summary>
        public string Title => CommonResources.need_scan_marking_code;


        /// <summary>
        /// Отдает и устанавливает Имя товара
        /// </summary>
        public string ProductName
        {
            get => _productName;
            private set => Set(ref _productName, value);
        }

        /// <summary>
        /// Отдает и устанавливает ошибку
        /// </summary>
        public string ErrorName
        {
            get => _errorName;
            private set => Set(ref _errorName, value);
        }
    }
}
