/*
 * An abstract base that requires subclasses to implement three parameterless command methods.
 */
namespace Cydevel.Core.Helpers.ViewModel
{
    public abstract class ViewModel : IViewModel
    {
        public abstract void CreateCommand();

        public abstract void StartCommand();

        public abstract void StopCommand();
    }
}
