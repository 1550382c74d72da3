using System;
using System.Threading.Tasks;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers.DependencyInjection;
using Cydevel.Core.Tests.Roots;
using CydevelServer;
using Microsoft.AspNetCore.Builder;

namespace Cydevel.Core.Tests
{
    /// <summary>
    /// The program as it stands after a cashier signs in: the server stand-in on a free loopback
    /// port, the application root with test platform services under a temporary folder, and the
    /// tenant and account containers the Core built during the sign-in.
    /// </summary>
    public sealed class SignedInProgram : IDisposable
    {
        private readonly TempFolder _folder = new TempFolder();

        private SignedInProgram(string seedPath = null)
        {
            Server = CydevelServerHost.Start("http://127.0.0.1:0", seedPath);
            Tenant = CydevelServerHost.BaseUrl(Server);
            (Email, Password) = CydevelServerHost.Store(Server).SignIn;
            Root = new TestApplicationCompositionRoot(_folder.Path);
            Application = Root.CreateAndConfigureResolver();
        }

        public WebApplication Server { get; }

        public string Tenant { get; }

        public string Email { get; }

        public string Password { get; }

        public TestApplicationCompositionRoot Root { get; }

        public IResolver Application { get; }

        public AccountContext Account { get; private set; }

        public IResolver AccountResolver => Account.Resolver;

        public IResolver TenantResolver => Application.Resolve<ITenantService>().GetTenantContext(Tenant).Resolver;

        /// <summary>The program at its start, before anyone signs in.</summary>
        public static SignedInProgram Start() => new SignedInProgram();

        public static async Task<SignedInProgram> SignIn(string seedPath = null)
        {
            var program = new SignedInProgram(seedPath);
            var (status, account) = await program.Application.Resolve<IAccountService>().Login(program.Tenant, program.Email, program.Password);
            if (status.Failure || !account.HasValue)
            {
                program.Dispose();
                throw new InvalidOperationException("Sign-in failed: " + status.Error);
            }

            program.Account = account.Value;
            return program;
        }

        public void Dispose()
        {
            Server.StopAsync().GetAwaiter().GetResult();
            Server.DisposeAsync().AsTask().GetAwaiter().GetResult();
            _folder.Dispose();
        }
    }
}
