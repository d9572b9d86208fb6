/*
 * Base for entity groups that Initialize binds to a Context; GetEntity delegates to that Context,
 * so Initialize must run first.
 */
namespace LorvaVel.EntityModel
{
    public abstract class EntityGroup
    {

        private Context context;

        protected Context Context
        {
            get
            {
                return this.context;
            }
        }

        internal void Initialize(Context context)
        {
            this.context = context;
        }

        protected T GetEntity<T>() where T : Entity, new()
        {
            return Context.GetEntity<T>();
        }

    }
}
