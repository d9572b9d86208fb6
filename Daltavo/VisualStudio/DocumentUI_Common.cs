/*
 * Contracts linking the document UI to a tree of entities. A presentation finds entities by key or
 * tag and exposes the root and current entity. Each peer handles activation, removal, children,
 * expansion and refresh, and points back to its presentation through Container.
 */
namespace Daltavo.VisualStudio
{
    using System;
    using System.ComponentModel.Design;
    using System.Windows.Forms;

    internal interface IEntityPresentation
    {
        Entity FindEntity(string uniqueKey);
        Entity[] FindEntitiesWithTag(object tag);
        Entity RootEntity { get; }
        Entity CurrentEntity { get; }
        object GetData();
    }

    [Flags]
    public enum EntityInitialState
    {
        Default = 0,
        ShowChildren = 1,
    }

    /// <summary>
    /// No member names 0; bits combine, so Self | ImmediateSubEntities is 3 and adding
    /// ReloadUnderlyingData makes 11.
    /// </summary>
    [Flags]
    public enum EntityRefreshBehaviour
    {
        Self = 1,
        ImmediateSubEntities = 2,
        AllSubEntities = 4,
        ReloadUnderlyingData = 8,
    }


    internal interface DocumentObjectBase
    {
        string Name { get; }
    }

    internal interface IEntityPeer
    {
        void Activate();
        void Remove();
        void AddChild(Entity child);
        void Expand();
        void Collapse(bool toInitialState);
        void Refresh(EntityRefreshBehaviour behaviour);
        Entity FindChild(string key);

        IEntityPresentation Container { get; }
    }

    internal interface DocumentUIBase
    {
        DocumentObjectBase DocumentObject { get; }
    }
}
