/*
 * Derives the raw model's function from the schema model's function, taking the raw schema type
 * and passing every argument unchanged to the matching base constructor.
 */
namespace Daltavo.VisualStudio.SchemaModel.Raw
{
    internal class Function : SchemaModel.Function
    {
        public Function(Schema schema, string name, string physicalName, string description, string physicalProcessName)
            : base((SchemaModel.Schema)schema, name, physicalName, description, physicalProcessName)
        {
        }

        /// <summary>
        /// This overload also carries alternate names for the function, its physical name and its
        /// physical process.
        /// </summary>
        public Function(Schema schema, string name, string alternateName, string physicalName, string physicalAlternateName, string description, string physicalProcessName, string physicalProcessAlternateName)
            : base((SchemaModel.Schema)schema, name, alternateName, physicalName, physicalAlternateName, description, physicalProcessName, physicalProcessAlternateName)
        {
        }
    }
}
