/*
 * Supplies BaseView by asking the object's Context for the entity of view type T.
 */
#region Using

using LorvaVel;
using Daltavo.Util;


#endregion


namespace LorvaVel.EntityModel
{
    public abstract class DataObject<T> : DataObject
        where T : View, new()
    {
        internal override View BaseView
        {
            get { return Context.GetEntity<T>(); }
        }
    }
}
