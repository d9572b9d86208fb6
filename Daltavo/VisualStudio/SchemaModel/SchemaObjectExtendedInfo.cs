namespace Daltavo.VisualStudio.SchemaModel
{
    /// <summary>
    /// Extended information for a schema object.
    /// </summary>
    internal abstract class SchemaObjectExtendedInfo
    {
    }
}
