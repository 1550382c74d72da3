namespace Cydevel.Core.Features.Infrastructure
{
    /// <summary>
    /// The connected scale.
    /// </summary>
    public interface IScale1CService
    {
        /// <summary>
        /// Weight on the scale in kilograms. Negative values are failures: -9 while the weight has
        /// not settled, other negatives when the scale cannot be read. Blocks while reading.
        /// </summary>
        double Weight { get; }
    }
}
