namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// Makes small UI helpers ("abilities", e.g. progress popups) that a caller owns and hides
    /// itself. Reached through <see cref="UIModule.Disk"/>.
    /// </summary>
    public class UIAbilityDisk
    {
        /// <summary>Makes a new ability of type T and gives it at once.</summary>
        public T NewUIAbilityAsync<T>() where T : class, new()
        {
            return new T();
        }
    }
}
