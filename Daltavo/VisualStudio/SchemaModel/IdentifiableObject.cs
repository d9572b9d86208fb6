namespace Daltavo.VisualStudio.SchemaModel
{
    /// <summary>
    /// Defines a schema object which is uniquely identifiable.
    /// </summary>
    public abstract class IdentifiableObject
    {
        /// <summary>
        /// Get the unique key for this object.
        /// </summary>
        public abstract string UniqueKey { get; }

        /// <summary>
        /// Calculate a unique key for an object from a list of object key parts.
        /// </summary>
        /// <param name="parts">List of object key parts.</param>
        /// <returns>Unique key.</returns>
        protected static string CreateUniqueKey(params string[] parts)
        {
            // Trim parts
            for (int i = 0; i < parts.Length; i++)
                parts[i] = parts[i].Trim();

            // Combine into one key
            return string.Join("_", parts).Trim().ToUpperInvariant();
        }
    }
}
