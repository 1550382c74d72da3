namespace Cydevel.Core.Helpers.ViewModel
{
    /// <summary>
    /// Filled in by the view while the request is raised: PermissionGranted tells whether the
    /// permission asked for is held.
    /// </summary>
    public sealed class CheckPermissionRequestedResult
    {
        public bool PermissionGranted { get; set; }
    }
}
