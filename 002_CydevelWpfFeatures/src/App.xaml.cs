using System.Windows;
using Cydevel.Core.Helpers.DependencyInjection;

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

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Start();
        }

        /// <summary>
        /// Builds the application container and opens the login window (App.Start.cs).
        /// </summary>
        partial void Start();
    }
}
