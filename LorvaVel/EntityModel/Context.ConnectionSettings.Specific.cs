/*
 * Settings subclass that stores the language as a struct T, usually an enum. It exposes the
 * language to the base class as an int by casting through object, which fails at run time unless T
 * boxes to an int.
 */
namespace LorvaVel.EntityModel
{
    public class ContextConnectionSettings<T> : ContextConnectionSettings where T : struct
    {
		#region Language

        T language = default(T);
		public new T Language
		{
			get { return language; }
            set { VerifyNotConnected(); language = value; }
		}

        internal override int LanguageNo
        {
            get { return (int)(object)Language; }
            set { Language = (T)(object)value; }
        }
		#endregion

        public ContextConnectionSettings(Context owner) : base(owner)
        { }
    }
}
