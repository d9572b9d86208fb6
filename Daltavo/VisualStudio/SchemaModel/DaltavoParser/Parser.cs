/*
 * Sorts a single expression token into one of four kinds: a quoted string literal, a starred
 * variable, a decimal number, or otherwise a field name. ParseExpression tests these in that order
 * and wraps the text in the matching Expression subclass. The string and number kinds share
 * ValueExpression<T>, which holds a read-only payload, and the field and variable kinds hold a
 * read-only name.
 */
namespace Daltavo.VisualStudio.SchemaModel.DaltavoParser
{
    internal class Parser
    {
        public Expression ParseExpression(string expression)
        {
            Expression target = null;
            // A token counts as a string only if it is at least two characters long and wrapped in
            // single quotes: 'abc' yields abc, '' yields an empty string, and a lone ' falls
            // through to the later checks. Testing quotes first keeps '*x' a string rather than a
            // variable. A null expression throws here.
            if (expression.Length >= 2 && expression.StartsWith("'") && expression.EndsWith("'"))
            {
                target = new StringValueExpression(expression.Substring(1, expression.Length-2));
            }
            else if (expression.StartsWith("*"))
            {
                // The leading star is dropped, so *Total gives the name Total, and a bare * gives
                // an empty name.
                target = new VariableExpression(expression.Substring(1));
            }
            else
            {
                decimal value;
                // decimal.TryParse uses the current culture, so whether 1,5 parses depends on the
                // thread's culture. Anything that does not parse becomes a field name exactly as
                // written.
                if (decimal.TryParse(expression, out value))
                {
                    target = new NumberValueExpression(value);
                }
                else
                {
                    target = new FieldExpression(expression);
                }
            }

            return target;
        }
    }

    internal abstract class Expression
    {

    }

    internal class FieldExpression : Expression
    {
        private readonly string name;

        public string Name { get { return name; } }

        public FieldExpression(string name)
        {
            this.name = name;
        }
    }

    internal class ValueExpression<T> : Expression
    {
        private readonly T value;

        public T Value { get { return value; } }

        public ValueExpression(T value)
        {
            this.value = value;
        }
    }

    internal class StringValueExpression : ValueExpression<string>
    {
        public StringValueExpression(string value) : base(value)
        {
        }
    }

    internal class NumberValueExpression : ValueExpression<decimal>
    {
        public NumberValueExpression(decimal value) : base(value)
        {
        }
    }

    internal class VariableExpression : Expression
    {
        private readonly string name;

        public string Name { get { return name; } }

        public VariableExpression(string name) 
        {
            this.name = name;
        }
    }
}
