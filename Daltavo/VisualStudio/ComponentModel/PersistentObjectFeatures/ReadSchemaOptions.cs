namespace Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures
{
    /// <summary>
    /// Contains information about the data that will be read upon deserialization of a PersistentObject object.
    /// Specifically, specifies if we will need Resources or Schema (or both)
    /// </summary>
    internal class ReadSchemaOptions
    {
		/// <summary>
		/// Says whether resources are to be read during deserialization.
		/// </summary>
		public bool Resources { get { return resources; } set { resources = value; } }
        private bool resources;

        /// <summary>
        /// Says whether the schema is to be read during deserialization.
        /// </summary>
        public bool Schema { get { return schema; } set { schema = value; } }
        private bool schema;
    }
}
