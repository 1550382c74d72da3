// Stand-in for Ucs's CheckPrintingResult: how printing the bank slip went.
namespace Ucs
{
    public sealed class CheckPrintingResult
    {
        public bool CheckPrintingSuccess { get; set; }

        /// <summary>
        /// Whatever the printing callback wants to hand back, such as the printer's own result.
        /// </summary>
        public object CheckPrintingData { get; set; }
    }
}
