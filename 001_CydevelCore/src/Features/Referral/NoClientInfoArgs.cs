/*
 * A settable pair of a visibility flag and a message string, both set together through the
 * constructor.
 */
namespace Cydevel.Core.Features.Referral
{
    public struct NoClientInfoArgs
    {
        public bool Visible { get; set; }
        public string Message { get; set; }

        public NoClientInfoArgs(bool visible, string message)
        {
            Visible = visible;
            Message = message;
        }
    }
}
