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

            Assert.Equal("(((NAME=='O''Neil')&&(CUSNO>=5))||(NAME<>:SQLNULL))", condition.GetString());
        }
    }
}
