/*
 * Checks that TaskConditionsEx.ToString turns each comparison type, stored as a short in
 * Condition, into the matching SQL-style predicate.
 */
using SymeNix.SyncManager.MSMCommon.Models;
using Xunit;

namespace SymeNix.SyncManager.Tests
{
    public class TaskConditionsTests
    {
        [Theory]
        [InlineData(ConditionsTypes.Minor, "<")]
        [InlineData(ConditionsTypes.MinorEqual, "<=")]
        [InlineData(ConditionsTypes.Equal, "=")]
        [InlineData(ConditionsTypes.MayorEqual, ">=")]
        [InlineData(ConditionsTypes.Mayor, ">")]
        public void ToStringGivesThePredicateOfEachOperator(ConditionsTypes Type, string Operator)
        {
            var condition = new TaskConditionsEx(new TaskConditions { SourceField = "A", DestinationField = "B", Condition = (short)Type });

            // The source field is compared to a parameter named after the destination field, and a
            // null source still matches when the parameter is not null.
            Assert.Equal("(A " + Operator + " @B OR (A IS NULL AND @B IS NOT NULL))", condition.ToString());
        }
    }
}
