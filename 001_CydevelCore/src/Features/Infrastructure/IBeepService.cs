/*
 * Plays feedback for a scan or an added item, with optional vibration.
 */
namespace Cydevel.Core.Features.Infrastructure
{
    public interface IBeepService
    {
        void ScannerBeep(bool vibrate);

        void ItemAddedBeep(bool vibrate);
    }
}
