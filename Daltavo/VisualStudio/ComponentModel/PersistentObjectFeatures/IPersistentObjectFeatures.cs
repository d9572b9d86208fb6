/*
 * Small interfaces for persistent objects, each adding one capability such as a name, description,
 * property list or lifecycle hook. A schema peer also has a logical name, reads its state from a
 * SchemaObject and can find its SchemaObject on a Server.
 */
namespace Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures
{
    using Daltavo.VisualStudio.SchemaModel;
    using System.ComponentModel;

    internal interface IHasSchemaObjectPeer : IHasLogicalName
    {
        string UniqueKey { get; set; }

        string DaltavoName { get; set; }

        void ReadSchemaObject(SchemaObject obj, ReadSchemaOptions options);

        SchemaObject DiscoverSchemaObject(Server server);
    }

    internal interface IHasLogicalName
    {
        string LogicalName { get; set; }
    }

    /// <summary>
    /// A description for the object.
    /// </summary>
    internal interface IDescription
    {
        string Description { get; }
    }

    internal interface IProperties
    {
        PropertyDescriptor[] Properties { get; }
    }

    /// <summary>
    /// Same shape as IDisplayName; only the interface type tells the two string values apart.
    /// </summary>
    internal interface IDisplayClass
    {
        string Value { get; }
    }

    internal interface IDisplayName
    {
        string Value { get; }
    }

    internal interface IOnInitializeEvent
    {
        void Handle(bool isDeserialized);
    }

    internal interface IBeforeSerializationEvent
    {
        void Handle();
    }
}
