/*
 * Tests ValidationSupport, where rules registered per property, optionally in a named group, run
 * through Validate for all rules or for one group, with failures collected in ErrorCollection and
 * each property also checkable through the indexer.
 */
using System;
using System.Collections.Generic;
using WpfUtil.Helpers;
using Xunit;

namespace Utils.Tests
{
    public class ValidationTests
    {
        [Fact]
        public void RulesValidateByGroupAndProperty()
        {
            var support = new ValidationSupport();
            string name = "";
            // A rule returns null when valid and a message otherwise; the lambda captures name, so
            // changing it changes the next result.
            support.AddValidationRule("Name", () => name.Length == 0 ? "name required" : null);
            support.AddValidationRule("address", "Street", first => first ? null : "street required");
            int validated = 0;
            support.Validated += (s, e) => validated++;

            Assert.False(support.Validate());
            Assert.True(support.HasError);
            Assert.Equal("name required", support.ErrorCollection["Name"]);

            name = "Jan";
            Assert.True(support.Validate());
            Assert.False(support.HasError);
            // An unregistered property gives null rather than throwing.
            Assert.Null(support["Unknown"]);

            name = "";
            // Reading the indexer reruns the Name rule and records its error in ErrorCollection.
            Assert.Equal("name required", support["Name"]);
            Assert.True(support.ErrorCollection.ContainsError("Name"));
            // Four Validated events are expected from the two Validate calls and two indexer reads
            // above.
            Assert.Equal(4, validated);

            support.Reset();
            // The Street rule passes on the first group validation after Reset and fails on later
            // ones as its flag argument turns false.
            Assert.True(support.Validate("address"));
            for (int i = 0; i < 3; i++)
                support.Validate("address");
            Assert.False(support.Validate("address"));
            Assert.Equal("street required", support.ErrorCollection["Street"]);
            // Reset cleared the Name error, and validating only the address group does not rerun
            // that rule.
            Assert.Null(support.ErrorCollection["Name"]);
        }

        [Fact]
        public void RuleNamesAreUniqueAndGroupsMustExist()
        {
            var support = new ValidationSupport();
            support.AddValidationRule("one", "Field", () => null);
            // Property names must be unique across groups, and validating an unknown group throws.
            Assert.Throws<ArgumentException>(() => support.AddValidationRule("two", "Field", () => null));
            Assert.Throws<KeyNotFoundException>(() => support.Validate("none"));
        }
    }
}
