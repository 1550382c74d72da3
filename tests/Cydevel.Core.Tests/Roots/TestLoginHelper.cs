using System.Collections.Generic;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Login;

namespace Cydevel.Core.Tests.Roots
{
    /// <summary>Records the login screens the program asks for instead of opening a window.</summary>
    public sealed class TestLoginHelper : LoginHelper
    {
        public TestLoginHelper(IAccountService accountService, ILogger logger) : base(accountService, logger)
        {
        }

        public List<LoginMode> OpenedLoginScreens { get; } = new List<LoginMode>();

        protected override void OpenLoginScreen(LoginMode loginMode) => OpenedLoginScreens.Add(loginMode);

        protected override bool IsLogoutPossible() => true;
    }
}
