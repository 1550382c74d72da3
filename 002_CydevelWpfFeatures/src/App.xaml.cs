using System.Windows;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Helpers.DependencyInjection;
using Cydevel.Wpf.Features.Ioc;
using Cydevel.Wpf.Features.Login;

namespace Cydevel.Wpf
{
    /// <summary>
    /// The program's start.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The application container's resolver; tenant and account containers are built on it.
        /// </summary>
        public static IResolver Resolver { get; private set; }

        /// <summary>
        /// Builds the application container, then opens the login window, which signs in at once
        /// when the current account is still signed in.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Resolver = new WpfSimpleInjectorApplicationCompositionRoot().CreateAndConfigureResolver();
            new LoginWindow(new LoginMode.Login.Start(true)).Show();
        }
    }
}
