/*
 * Builds filter and computed-value expressions as text by overloading C# operators on typed
 * wrapper classes. Each node stores one finished string: Column passes a name through unchanged,
 * implicit conversions turn literals into quoted or formatted text, and each operator wraps both
 * operand strings as "(left op right)". Comparisons on string, number, date, time and datetime
 * nodes yield a BooleanExpression, which And and Or can combine further. GetString, internal to
 * the assembly, reads the final text. The type parameter T only ties operands together, because
 * every operator requires both sides to share the same T.
 */
using System;
using System.Text;
using System.Globalization;

namespace LorvaVel.EntityModel
{
	/// <summary>
	/// A node never changes after construction: str is set only in the constructors. A composite
	/// node copies its operands' text when it is built, so it does not depend on the operand
	/// objects afterwards.
	/// </summary>
	public abstract class Expression
	{
		readonly string str;

		internal string GetString()
		{
			return this.str;
		}

		/// <summary>
		/// Full parenthesizing keeps C# evaluation order in the text regardless of how the consumer
		/// ranks operators; for example, a + b * c on numbers yields "(a+(b*c))". Both operands
		/// must be non-null, since GetString is called on each.
		/// </summary>
		protected Expression(Expression leftOperand, string op, Expression rightOperand)
		{
			this.str = "(" + leftOperand.GetString() + op + rightOperand.GetString() + ")";
		}

		protected Expression(string str)
		{
			this.str = str;
		}

		/// <summary>
		/// Only NullDbValue gets a text, the ":SQLNULL" token. For any other DbValue the result is
		/// null, and that null becomes the node's string.
		/// </summary>
		protected static string GetDbValueStr(DbValue dbValue)
		{
			string str = null;
			if (dbValue is NullDbValue)
				str = ":SQLNULL";
			return str;
		}
	}
    
	public class StringExpression<T> : Expression
    {
		internal StringExpression(string str) : base(str)
		{
		}

		internal StringExpression(StringExpression<T> leftOperand, string op, StringExpression<T> rightOperand) :
			base(leftOperand, op, rightOperand)
		{
		}

		/// <summary>
		/// The name is used verbatim, with no quoting or escaping, so it must already be valid in
		/// the target syntax; the same holds for every Column method here.
		/// </summary>
		public static StringExpression<T> Column(string daltavoName)
        {
			return new StringExpression<T>(daltavoName);
        }

        public static StringExpression<T> operator +(StringExpression<T> expr1, StringExpression<T> expr2)
        {
			return new StringExpression<T>(expr1, "+", expr2);
        }

		/// <summary>
		/// Equality is written "==" but inequality "&lt;&gt;", in every expression class here. This
		/// == returns an expression, not a bool, so it cannot serve as an if condition.
		/// </summary>
		public static BooleanExpression<T> operator ==(StringExpression<T> expr1, StringExpression<T> expr2)
        {
			return new BooleanExpression<T>(expr1, "==", expr2);
        }

		public static BooleanExpression<T> operator !=(StringExpression<T> expr1, StringExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, "<>", expr2);
		}

		/// <summary>
		/// Embedded apostrophes are doubled, so O'Neil becomes 'O''Neil'. A null string
		/// concatenates as empty, so null and "" both yield ''.
		/// </summary>
		public static implicit operator StringExpression<T> (string literal)
        {
			return new StringExpression<T>("'" + (literal == null ? null : literal.Replace("'", "''")) + "'");
        }

		public static implicit operator StringExpression<T>(DbValue dbValue)
		{
			return new StringExpression<T>(GetDbValueStr(dbValue));
		}

		/// <summary>
		/// Overloading == and != makes the language expect Equals and GetHashCode overrides as
		/// well. These return a constant and false, so no two expressions ever compare equal, not
		/// even an instance with itself, and they are unsuited as keys in hash-based collections.
		/// </summary>
		public override int GetHashCode()
		{
			return 0;
		}

		public override bool Equals(object obj)
		{
			return false;
		}
	}

	public class NumberExpression<T> : Expression
	{
		internal NumberExpression(string str) : base(str)
		{
		}

		internal NumberExpression(NumberExpression<T> leftOperand, string op, NumberExpression<T> rightOperand) :
			base(leftOperand, op, rightOperand)
		{
		}

		public static NumberExpression<T> Column(string daltavoName)
		{
			return new NumberExpression<T>(daltavoName);
		}

		/// <summary>
		/// Integer literals of any smaller type convert through this overload and give plain
		/// digits, e.g. 42 becomes "42".
		/// </summary>
		public static implicit operator NumberExpression<T>(long literal)
		{
			return new NumberExpression<T>(literal.ToString());
		}

		public static implicit operator NumberExpression<T>(double literal)
		{
			// Invariant culture keeps '.' as the decimal separator, so 1.5 stays "1.5" even where
			// the current culture would write "1,5".
			return new NumberExpression<T>(literal.ToString(CultureInfo.InvariantCulture));
		}

		public static implicit operator NumberExpression<T>(decimal literal)
		{
			return new NumberExpression<T>(literal.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Arithmetic results stay NumberExpression, so they can be nested and compared; for
		/// example, (Column("Qty") * 2) &gt; 10 gives "((Qty*2)&gt;10)".
		/// </summary>
		public static NumberExpression<T> operator +(NumberExpression<T> expr1, NumberExpression<T> expr2)
		{
			return new NumberExpression<T>(expr1, "+", expr2);
		}

		public static NumberExpression<T> operator -(NumberExpression<T> expr1, NumberExpression<T> expr2)
		{
			return new NumberExpression<T>(expr1, "-", expr2);
		}

		public static NumberExpression<T> operator *(NumberExpression<T> expr1, NumberExpression<T> expr2)
		{
			return new NumberExpression<T>(expr1, "*", expr2);
		}

		public static NumberExpression<T> operator /(NumberExpression<T> expr1, NumberExpression<T> expr2)
		{
			return new NumberExpression<T>(expr1, "/", expr2);
		}

		public static BooleanExpression<T> operator ==(NumberExpression<T> expr1, NumberExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, "==", expr2);
		}

		public static BooleanExpression<T> operator !=(NumberExpression<T> expr1, NumberExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, "<>", expr2);
		}

		public static BooleanExpression<T> operator >(NumberExpression<T> expr1, NumberExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, ">", expr2);
		}

		public static BooleanExpression<T> operator >=(NumberExpression<T> expr1, NumberExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, ">=", expr2);
		}

		public static BooleanExpression<T> operator <(NumberExpression<T> expr1, NumberExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, "<", expr2);
		}

		public static BooleanExpression<T> operator <=(NumberExpression<T> expr1, NumberExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, "<=", expr2);
		}

		public override int GetHashCode()
		{
			return 0;
		}

		public override bool Equals(object obj)
		{
			return false;
		}
	}

	public class DateExpression<T> : Expression
	{
		internal DateExpression(string str) : base(str)
		{
		}

		internal DateExpression(DateExpression<T> leftOperand, string op, DateExpression<T> rightOperand) :
			base(leftOperand, op, rightOperand)
		{
		}

		public static DateExpression<T> Column(string daltavoName)
		{
			return new DateExpression<T>(daltavoName);
		}

        /// <summary>
        /// Field.GetDbValue formats the DateTime for FieldType.Date, and the resulting text is
        /// wrapped in single quotes without further escaping.
        /// </summary>
        public static implicit operator DateExpression<T>(DateTime value)
        {
			var str = Field.GetDbValue(value, FieldType.Date).ToString();
			return new DateExpression<T>("'" + str + "'");
        }

		public static implicit operator DateExpression<T>(DbValue dbValue)
		{
			// Lets a NullDbValue stand on one side of a comparison; for example, comparing a
			// column D with a NullDbValue via == gives "(D==:SQLNULL)".
			return new DateExpression<T>(GetDbValueStr(dbValue));
		}

		public static BooleanExpression<T> operator ==(DateExpression<T> expr1, DateExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, "==", expr2);
		}

		public static BooleanExpression<T> operator !=(DateExpression<T> expr1, DateExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, "<>", expr2);
		}

		public static BooleanExpression<T> operator >(DateExpression<T> expr1, DateExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, ">", expr2);
		}

		public static BooleanExpression<T> operator >=(DateExpression<T> expr1, DateExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, ">=", expr2);
		}

		public static BooleanExpression<T> operator <(DateExpression<T> expr1, DateExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, "<", expr2);
		}

		public static BooleanExpression<T> operator <=(DateExpression<T> expr1, DateExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, "<=", expr2);
		}

		public override int GetHashCode()
		{
			return 0;
		}

		public override bool Equals(object obj)
		{
			return false;
		}
	}

	public class TimeExpression<T> : Expression
	{
		internal TimeExpression(string str) : base(str)
		{
		}

		internal TimeExpression(TimeExpression<T> leftOperand, string op, TimeExpression<T> rightOperand) :
			base(leftOperand, op, rightOperand)
		{
		}

		public static TimeExpression<T> Column(string daltavoName)
		{
			return new TimeExpression<T>(daltavoName);
		}

		public static implicit operator TimeExpression<T>(DateTime value)
		{
			// Same pattern as the date conversion, but the value is formatted through
			// FieldType.Time before quoting.
			var str = Field.GetDbValue(value, FieldType.Time).ToString();
			return new TimeExpression<T>("'" + str + "'");
		}

		public static BooleanExpression<T> operator ==(TimeExpression<T> expr1, TimeExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, "==", expr2);
		}

		public static BooleanExpression<T> operator !=(TimeExpression<T> expr1, TimeExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, "<>", expr2);
		}

		public static BooleanExpression<T> operator >(TimeExpression<T> expr1, TimeExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, ">", expr2);
		}

		public static BooleanExpression<T> operator >=(TimeExpression<T> expr1, TimeExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, ">=", expr2);
		}

		public static BooleanExpression<T> operator <(TimeExpression<T> expr1, TimeExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, "<", expr2);
		}

		public static BooleanExpression<T> operator <=(TimeExpression<T> expr1, TimeExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, "<=", expr2);
		}

		public override int GetHashCode()
		{
			return 0;
		}

		public override bool Equals(object obj)
		{
			return false;
		}
	}

	public class DateTimeExpression<T> : Expression
	{
		internal DateTimeExpression(string str) : base(str)
		{
		}

		internal DateTimeExpression(DateTimeExpression<T> leftOperand, string op, DateTimeExpression<T> rightOperand) :
			base(leftOperand, op, rightOperand)
		{
		}

		public static DateTimeExpression<T> Column(string daltavoName)
		{
			return new DateTimeExpression<T>(daltavoName);
		}

		public static implicit operator DateTimeExpression<T>(DateTime value)
		{
			// Formatted through FieldType.Datetime, then wrapped in single quotes like the date
			// and time conversions.
			var str = Field.GetDbValue(value, FieldType.Datetime).ToString();
			return new DateTimeExpression<T>("'" + str + "'");
		}

		public static BooleanExpression<T> operator ==(DateTimeExpression<T> expr1, DateTimeExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, "==", expr2);
		}

		public static BooleanExpression<T> operator !=(DateTimeExpression<T> expr1, DateTimeExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, "<>", expr2);
		}

		public static BooleanExpression<T> operator >(DateTimeExpression<T> expr1, DateTimeExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, ">", expr2);
		}

		public static BooleanExpression<T> operator >=(DateTimeExpression<T> expr1, DateTimeExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, ">=", expr2);
		}

		public static BooleanExpression<T> operator <(DateTimeExpression<T> expr1, DateTimeExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, "<", expr2);
		}

		public static BooleanExpression<T> operator <=(DateTimeExpression<T> expr1, DateTimeExpression<T> expr2)
		{
			return new BooleanExpression<T>(expr1, "<=", expr2);
		}

		public static implicit operator DateTimeExpression<T>(DbValue dbValue)
		{
			return new DateTimeExpression<T>(GetDbValueStr(dbValue));
		}

		public override int GetHashCode()
		{
			return 0;
		}

		public override bool Equals(object obj)
		{
			return false;
		}
	}

	/// <summary>
	/// Result type of every comparison. Its binary constructor accepts any Expression, so
	/// comparisons on the other node types can produce it.
	/// </summary>
	public class BooleanExpression<T> : Expression
	{
		internal BooleanExpression(string str) : base(str)
		{
		}

		internal BooleanExpression(Expression leftOperand, string op, Expression rightOperand) :
			base(leftOperand, op, rightOperand)
		{
		}

		public static BooleanExpression<T> Column(string daltavoName)
		{
			return new BooleanExpression<T>(daltavoName);
		}

		/// <summary>
		/// Boolean literals become 1 and 0, which is also how == and != below write their right
		/// side; for example, Column("Active") == true gives "(Active==1)".
		/// </summary>
		public static implicit operator BooleanExpression<T>(bool literal)
		{
			return literal ? new BooleanExpression<T>("1") : new BooleanExpression<T>("0");
		}

		/// <summary>
		/// Only a bool literal is accepted on the right. Comparing two BooleanExpression values
		/// with == does not match this overload and uses reference equality, which returns a plain
		/// bool.
		/// </summary>
		public static BooleanExpression<T> operator ==(BooleanExpression<T> expr, bool literal)
		{
			return new BooleanExpression<T>(expr, "==", (BooleanExpression<T>)literal);
		}

		public static BooleanExpression<T> operator !=(BooleanExpression<T> expr, bool literal)
		{
			return new BooleanExpression<T>(expr, "<>", (BooleanExpression<T>)literal);
		}

		public override int GetHashCode()
		{
			return 0;
		}

		public override bool Equals(object obj)
		{
			return false;
		}

		/// <summary>
		/// Chaining nests from the left: a.And(b).Or(c) gives "((a&amp;&amp;b)||c)", with a, b and
		/// c standing for the operand texts.
		/// </summary>
		public BooleanExpression<T> And(BooleanExpression<T> expr2)
		{
			return new BooleanExpression<T>(this, "&&", expr2);
		}

		public BooleanExpression<T> Or(BooleanExpression<T> expr2)
		{
			return new BooleanExpression<T>(this, "||", expr2);
		}
	}
}
