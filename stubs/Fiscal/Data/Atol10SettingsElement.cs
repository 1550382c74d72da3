// Stand-in for the Fiscal library's Atol10SettingsElement (one choice for an Atol 10 connection setting).
namespace Fiscal.Data
{
    public sealed class Atol10SettingsElement
    {
        public Atol10SettingsElement(string key, string description)
        {
            Key = key;
            Description = description;
        }

        /// <summary>
        /// The value the driver stores.
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// The text shown to the user.
        /// </summary>
        public string Description { get; }
    }
}
