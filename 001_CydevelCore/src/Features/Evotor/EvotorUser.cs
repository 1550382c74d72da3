namespace Cydevel.Core.Features.Evotor
{
    /// <summary>
    /// The user signed in on the Evotor terminal; Uuid is what the Evotor login sends.
    /// </summary>
    public sealed class EvotorUser
    {
        public string Uuid { get; set; }

        public string Name { get; set; }
    }
}
