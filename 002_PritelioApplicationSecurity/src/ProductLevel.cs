namespace Pritelio.Application.Security
{
    /// <summary>
    /// The hierarchy is Entry &lt; Light &lt; Full
    /// </summary>
    public enum ProductLevel
    {
        /// <summary>
        /// TimeHasp stores a level as its value minus one, and StandardHasp uses the value as a
        /// byte index.
        /// </summary>
        None,
        Entry,
        Light,
        Full
    }
}
