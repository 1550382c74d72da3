/*
 * Keeps the Core's settings preparation behaviour unchanged, under a sealed type that the
 * application container registers.
 */
using Cydevel.Core.Features.Settings;

namespace Cydevel.Core.Tests.Roots
{
    public sealed class TestApplicationSettingsPrepareService : ApplicationSettingsPrepareService
    {
    }
}
