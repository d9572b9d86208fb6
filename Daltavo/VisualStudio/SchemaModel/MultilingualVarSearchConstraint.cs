/*
 * Defines the filters for picking multilingual variables out of a schema. The base instance
 * applies no filter, Alpha selects by a letter index and NameIn selects by a set of names.
 * MultilingualVarSearchInfo wraps one of these, and its implicit conversion lets a bare constraint
 * be passed wherever search info is expected. Schema.GetMultilingualVariables branches on the
 * constraint's concrete type.
 */
using System.Collections.Generic;

namespace Daltavo.VisualStudio.SchemaModel
{
    internal class MultilingualVarSearchConstraint
    {
        public MultilingualVarSearchConstraint() { }

        /// <summary>
        /// Shared instance that matches neither subtype test in Schema.GetMultilingualVariables, so
        /// it takes the unfiltered branch.
        /// </summary>
        public static readonly MultilingualVarSearchConstraint None = new MultilingualVarSearchConstraint();

        public class Alpha : MultilingualVarSearchConstraint, IAlphaSearchConstraint
        {
            private int index;

            public int Index
            {
                get { return index; }
            }

            public Alpha(int index)
            {
                this.index = index;
            }
        }

        public class NameIn : MultilingualVarSearchConstraint, INameInConstraint
        {
            private readonly ICollection<string> names;

            public ICollection<string> Names
            {
                get { return names; }
            }

            /// <summary>
            /// The params array itself becomes the collection, so a caller passing an existing
            /// array shares that instance.
            /// </summary>
            public NameIn(params string[] names)
            {
                this.names = names;
            }

            public NameIn(ICollection<string> names)
            {
                this.names = names;
            }

            public INameInConstraint CreateNew(ICollection<string> names)
            {
                return new NameIn(names);
            }
        }
    }

    internal class MultilingualVarSearchInfo : RetrieveObjectsInfo<MultilingualVarSearchConstraint>
    {
        public static implicit operator MultilingualVarSearchInfo(MultilingualVarSearchConstraint constraint)
        {
            return new MultilingualVarSearchInfo { Constraint = constraint };
        }
    }
}
