/*
 * Only the shared None value exists, since the constructor is private.
 */
namespace Daltavo.VisualStudio.SchemaModel
{
	class RelationshipSearchConstraint
	{
		RelationshipSearchConstraint()
		{
		}
		public readonly static RelationshipSearchConstraint None = new RelationshipSearchConstraint();
	}
}
