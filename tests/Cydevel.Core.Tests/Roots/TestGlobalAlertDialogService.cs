using System.Collections.Generic;
using Cydevel.Core.Features.Infrastructure;

namespace Cydevel.Core.Tests.Roots
{
    /// <summary>Keeps the alerts the program shows, so a test can read them.</summary>
    public sealed class TestGlobalAlertDialogService : IGlobalAlertDialogService
    {
        public List<string> Messages { get; } = new List<string>();

        public void ShowDialog(string message) => Messages.Add(message);
    }
}
