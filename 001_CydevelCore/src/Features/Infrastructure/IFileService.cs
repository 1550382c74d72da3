namespace Cydevel.Core.Features.Infrastructure
{
    /// <summary>
    /// Hands a file to the program the platform opens such files with.
    /// </summary>
    public interface IFileService
    {
        void OpenFile(string path);
    }
}
