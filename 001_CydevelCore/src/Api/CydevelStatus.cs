namespace Cydevel.Core.Api
{
    /// <summary>
    /// Coarse outcome of a server call, for callers that only branch on success, a missing
    /// object, a network failure or any other error.
    /// </summary>
    public enum CydevelStatus
    {
        Ok,
        NotFound,
        NetworkError,
        Error
    }
}
