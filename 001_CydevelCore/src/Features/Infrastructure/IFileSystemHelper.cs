/*
 * Sets or clears the skip-backup attribute on a path.
 */
namespace Cydevel.Core.Features.Infrastructure
{
    public interface IFileSystemHelper
    {
        void SetSkipBackupAttribute(string path, bool value);
    }
}
