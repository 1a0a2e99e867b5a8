/*
 * Checks ExceptionUserNotifyPolicy with don't-show-if-last-equals rules. Once an instance is
 * reported as raised, that same instance is suppressed. Other instances, types without a rule, and
 * null are still shown. PostExceptionNotRaised for the type clears the suppression.
 */
using System;
using Xunit;

namespace Utils.Tests
{
    public class NotifyPolicyTests
    {
        [Fact]
        public void SameRaisedInstanceIsNotShownAgainUntilNotRaised()
        {
            var policy = new ExceptionUserNotifyPolicy();
            policy.Factory.AddDontShowIfLastEqualsRule(typeof(InvalidOperationException));
            var raised = new InvalidOperationException();

            Assert.True(policy.ShouldNotifyUser(raised));
            policy.PostExceptionRaised(raised);
            // Suppression matches the raised instance, not its type: a new
            // InvalidOperationException is still shown.
            Assert.False(policy.ShouldNotifyUser(raised));
            Assert.True(policy.ShouldNotifyUser(new InvalidOperationException()));

            var other = new ArgumentException();
            // ArgumentException has no rule here, so it is shown even right after being raised.
            policy.PostExceptionRaised(other);
            Assert.True(policy.ShouldNotifyUser(other));

            policy.PostExceptionNotRaised(typeof(InvalidOperationException));
            // Reporting the type as not raised clears the stored instance, so it is shown again.
            Assert.True(policy.ShouldNotifyUser(raised));
        }

        [Fact]
        public void RulesForMoreTypesJoinAndNullIsShown()
        {
            var policy = new ExceptionUserNotifyPolicy();
            policy.Factory.AddDontShowIfLastEqualsRule(typeof(InvalidOperationException));
            policy.Factory.AddDontShowIfLastEqualsRule(typeof(ArgumentException));
            // Registering the same rule twice is accepted.
            policy.Factory.AddDontShowIfLastEqualsRule(typeof(ArgumentException));
            var raised = new ArgumentException();
            policy.PostExceptionRaised(raised);

            Assert.False(policy.ShouldNotifyUser(raised));
            // Null is shown. An ArgumentNullException is a different instance from the one raised,
            // so it is shown too.
            Assert.True(policy.ShouldNotifyUser(null));
            Assert.True(policy.ShouldNotifyUser(new ArgumentNullException()));
        }
    }
}
