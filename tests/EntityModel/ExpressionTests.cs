/*
 * Checks how typed column conditions render as text: each comparison in its own parentheses,
 * And/Or wrapping what came before, quotes in literals doubled, null as :SQLNULL, dates year
 * first, and numbers with a point under any culture.
 */
using Xunit;
using LorvaVel.EntityModel;

namespace Tests.EntityModel
{
    public class ExpressionTests
    {
        [Fact]
        public void ConditionRendersAsParenthesisedWhereClauseWithQuotesDoubled()
        {
            BooleanExpression<Customer> condition =
                (StringExpression<Customer>.Column("NAME") == "O'Neil")
                .And(NumberExpression<Customer>.Column("CUSNO") >= 5L)
                .Or(StringExpression<Customer>.Column("NAME") != DbValue.Null);

            // Or wraps the And, and the And wraps the first comparison, so the chain nests from
            // the left; O'Neil is written as 'O''Neil'.
            Assert.Equal("(((NAME=='O''Neil')&&(CUSNO>=5))||(NAME<>:SQLNULL))", condition.GetString());
            Assert.Equal("(CREATED>='2020-03-05 14:07:09')",
                (DateTimeExpression<Customer>.Column("CREATED") >= new System.DateTime(2020, 3, 5, 14, 7, 9)).GetString());

            // numbers are written with a point whatever the culture
            System.Globalization.CultureInfo saved = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                Assert.Equal("(BAL>=1.5)", (NumberExpression<Customer>.Column("BAL") >= 1.5m).GetString());
                Assert.Equal("(BAL<2.25)", (NumberExpression<Customer>.Column("BAL") < 2.25).GetString());
            }
            finally
            {
                // Restored in finally, so a failing assert leaves no German culture behind for
                // later tests on this thread.
                System.Threading.Thread.CurrentThread.CurrentCulture = saved;
            }
        }
    }
}
