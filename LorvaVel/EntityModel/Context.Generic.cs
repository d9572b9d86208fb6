/*
 * Typed layer over Context: the factory overrides build the culture-specific object as a T that is
 * initialized with this context, and the data set as a U that is pointed back to this context,
 * while the shadowing properties cast the base values to T, U and ContextConnectionSettings<V>.
 */
using System.Data;

namespace LorvaVel.EntityModel
{
    public abstract class Context<T, U, V> : Context
        where T : CultureSpecific, new()
        where U : DataSet, new()
        where V : struct
    {
        #region "Constructors"

        /// <summary>
        /// Passes null as the context argument to the base.
        /// </summary>
        public Context(bool objectTrackingEnabled)
            : base(null, objectTrackingEnabled)
        {
        }

        public Context(Context context, bool objectTrackingEnabled)
            : base(context, objectTrackingEnabled)
        {
        }
        
        #endregion

        #region "Properties"
        
        public new T Localized
        {
            get
            {
                // An explicit cast, so a base value of another type throws InvalidCastException.
                return (T)base.Localized;
            }
        }

        public new U DataSet
        {
            get { return (U)base.DataSet; }
        }

        public new ContextConnectionSettings<V> Settings
        {
            get { return (ContextConnectionSettings<V>)Properties; }
        }

        #endregion

        #region "Methods"

        protected override CultureSpecific CreateCultureSpecific()
        {
            CultureSpecific cs = new T();
            cs.Initialize(this);
            return cs;
        }

        protected override DataSet CreateDataSet()
        {
            DataSet ds = new U();
            ds.Context = this;
            return ds;
        }
        
        #endregion
    }
}
