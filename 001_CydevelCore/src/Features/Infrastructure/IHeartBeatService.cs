namespace Cydevel.Core.Features.Infrastructure
{
    /// <summary>
    /// Starts the heartbeat; this interface offers no way to stop it.
    /// </summary>
    public interface IHeartBeatService
    {
        void Start();
    }
}
