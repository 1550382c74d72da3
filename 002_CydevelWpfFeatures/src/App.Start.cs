using Cydevel.Core.Features.Login;
using Cydevel.Wpf.Features.Ioc;
using Cydevel.Wpf.Features.Login;

namespace Cydevel.Wpf
{
    public partial class App
    {
        /// <summary>
        /// Builds the application container, then opens the login window, which signs in at once
        /// when the current account is still signed in.
        /// </summary>
        partial void Start()
        {
            Resolver = new WpfSimpleInjectorApplicationCompositionRoot().CreateAndConfigureResolver();

            new LoginWindow(new LoginMode.Login.Start(true)).Show();
        }
    }
}
