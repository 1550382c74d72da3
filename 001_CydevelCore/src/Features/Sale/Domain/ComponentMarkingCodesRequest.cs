using System.Diagnostics.CodeAnalysis;
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Features.Sale.Domain
{
    /// <summary>
    /// запрос для сканировани кодов когда один товар в нескольких экземплярах
    /// </summary>
    public class ComponentMarkingCodesRequest
    {
        /// <summary>
        /// / Количество
        /// </summary>
        public int Amount;

        /// <summary>
        /// Название экземпляра
        /// </summary>
        public string Title;

    }
}
