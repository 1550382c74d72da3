using System.Windows;

namespace Cydevel.Wpf
{
    /// <summary>
    /// The program's start.
    /// </summary>
    public partial class App : Application
    {
    }
}
