/*
 * Implicit values 0 to 2, with Auto as the default value.
 */
namespace Cydevel.Core.Database.ApplicationDatabase.Entities
{
    public enum TabletMode
    {
        Auto,
        ForceOn,
        ForceOff
    }
}
