/*
 * Defines the filters for picking functions out of a schema. The base instance applies no filter,
 * Alpha selects by a letter index and NameIn selects by a set of names. FunctionSearchInfo wraps
 * one of these, and its implicit conversion lets a bare constraint be passed wherever function
 * search info is expected. Schema.GetFunctions then branches on the constraint's concrete type.
 */
using System.Collections.Generic;

namespace Daltavo.VisualStudio.SchemaModel
{
    internal class FunctionSearchConstraint
    {
        public FunctionSearchConstraint() { }

        /// <summary>
        /// Shared instance that is neither Alpha nor NameIn, so Schema.GetFunctions sends it down
        /// the unfiltered load path.
        /// </summary>
        public static readonly FunctionSearchConstraint None = new FunctionSearchConstraint();

        public class Alpha : FunctionSearchConstraint, IAlphaSearchConstraint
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

        public class NameIn : FunctionSearchConstraint, INameInConstraint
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

            /// <summary>
            /// Lets code holding only INameInConstraint build a constraint of this same concrete
            /// type for a different set of names.
            /// </summary>
            public INameInConstraint CreateNew(ICollection<string> names)
            {
                return new NameIn(names);
            }
        }
    }

    internal class FunctionSearchInfo : RetrieveObjectsInfo<FunctionSearchConstraint>
    {
        /// <summary>
        /// Allows a call such as GetFunctions(new FunctionSearchConstraint.NameIn("X")) without
        /// building the info object by hand.
        /// </summary>
        public static implicit operator FunctionSearchInfo(FunctionSearchConstraint constraint)
        {
            return new FunctionSearchInfo { Constraint = constraint };
        }
    }
}
