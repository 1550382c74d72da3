/*
 * Reports whether the "what's new" content should appear, and records that it was handled.
 */
namespace Cydevel.Core.Features.WhatsNew
{
    public interface IWhatsNewService
    {
        bool NeedShowWhatsNew { get; }
        void SetWhatsNewFlag();
    }
}
