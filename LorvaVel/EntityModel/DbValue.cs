namespace LorvaVel.EntityModel
{
	/// <summary>
	/// Abstract primitive model, this is the base model of all primitive model, such as <see cref="StringModel"/>.
	/// </summary>
	public class DbValue
	{

		/// <summary>
		/// Represent DB NULL value for primitive data type such as <see cref="StringModel"/>.
		/// </summary>
		public static readonly NullDbValue Null = new NullDbValue();

	}

    /// <summary>
    /// Type of the DbValue.Null singleton, so DB NULL can be told apart from a C# null.
    /// </summary>
    public class NullDbValue: DbValue {
    }
}
