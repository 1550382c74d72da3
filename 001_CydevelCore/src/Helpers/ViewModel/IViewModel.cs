/*
 * Three parameterless lifecycle calls a view model exposes: create, start and stop.
 */
namespace Cydevel.Core.Helpers.ViewModel
{
    public interface IViewModel
    {
        void CreateCommand();
        void StartCommand();
        void StopCommand();
    }
}
