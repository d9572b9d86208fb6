/*
 * Abstract base that gives entities a settable Context, which SystemVariable uses to fetch its
 * values.
 */
namespace LorvaVel.EntityModel
{
    public abstract class Entity
    {
        Context context;

        internal virtual Context Context
        {
            get { return context; }
            set { context = value; }
        }

        protected Entity()
        { }
    }
}
