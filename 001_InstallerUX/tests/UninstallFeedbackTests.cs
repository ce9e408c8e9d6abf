/*
 * Steps an uninstall survey through its states and checks which error it reports at each step and
 * when it becomes valid.
 */
using InstallerUX.Localization;
using InstallerUX.Models;
using Xunit;

namespace InstallerUX.Tests
{
    public class UninstallFeedbackTests
    {
        [Fact]
        public void TheSurveyIsValidOnlyWithAReasonAValidEmailAndAMessageForOther()
        {
            var feedback = new UninstallFeedback();
            // With no reason chosen, the survey asks for one and stays disabled.
            Assert.Equal(UIStrings.textFeedbackErrorSelectOption, feedback.Error);
            Assert.False(feedback.Valid);
            Assert.False(feedback.IsEnabled);

            feedback.UninstallReason = UninstallReason.Other;
            // The Other reason requires a message, and the placeholder changes to match it.
            Assert.Equal(UIStrings.textFeedbackErrorMessage, feedback.Error);
            Assert.Equal(UIStrings.textFeedbackMsgOther, feedback.MessagePlaceholder);

            feedback.Message = "Too slow";
            feedback.Email = "not an address";
            // Once the message is given, the invalid address becomes the error being reported.
            Assert.Equal(UIStrings.textFeedbackErrorInvalidEmail, feedback.Error);

            feedback.Email = "user@example.com";
            Assert.True(feedback.Valid);
            Assert.True(feedback.HasMessage());

            // Going back to no reason clears what was typed
            feedback.UninstallReason = UninstallReason.Unspecified;
            // Choosing no reason again empties the message and the address.
            Assert.Equal("", feedback.Message);
            Assert.Equal("", feedback.Email);
        }
    }
}
