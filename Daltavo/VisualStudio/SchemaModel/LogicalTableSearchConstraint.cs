/*
 * Describes a logical-table search filter; the private constructor leaves None and the nested
 * NameIn, which keeps the caller's names array, as the only forms.
 */
namespace Daltavo.VisualStudio.SchemaModel
{
	class LogicalTableSearchConstraint
	{
		LogicalTableSearchConstraint()
		{
		}

		public readonly static LogicalTableSearchConstraint None = new LogicalTableSearchConstraint();

		public class NameIn : LogicalTableSearchConstraint
		{
			string[] names;

			public NameIn(params string[] names)
			{
				this.names = names;
			}

			public string[] Names
			{
				get
				{
					return names;
				}
			}
		}
	}
}
