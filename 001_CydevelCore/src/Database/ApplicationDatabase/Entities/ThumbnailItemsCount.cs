/*
 * Each member's value equals its count, 3 to 10; Auto is 0 and the default.
 */
namespace Cydevel.Core.Database.ApplicationDatabase.Entities
{
    public enum ThumbnailItemsCount
    {
        Auto = 0,
        Three = 3,
        Four = 4,
        Five = 5,
        Six = 6,
        Seven = 7,
        Eight = 8,
        Nine = 9,
        Ten = 10,
    }
}
