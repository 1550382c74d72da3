/*
 * Periodic synchronization timer that can be restarted or stopped and raises an event when its
 * period elapses.
 */
using System;

namespace Cydevel.Core.Features.PriceList
{
    public interface ISynchroniazationTimerService
    {
        event EventHandler SynchronizationPeriodElapsed;

        void Restart();

        void Stop();
    }
}
