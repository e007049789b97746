/*
 * Checks that SelectPreviousPage retraces the SelectPage calls in reverse: after InstallSettings,
 * SelectFeatures and ConfirmFeatures, two steps back give SelectFeatures and then InstallSettings.
 */
using Xunit;

namespace Bundle.UI.Tests
{
    public class WizardViewModelTests
    {
        [Fact]
        public void PreviousPageWalksBackThroughThePagesShownBefore()
        {
            var wizard = new WizardViewModel();
            foreach (var name in new[] { "InstallSettings", "SelectFeatures", "ConfirmFeatures" })
            {
                // Three pages of one view-model type fill the wizard; the test checks only their
                // names.
                wizard.Pages.Add(new ConfirmPageViewModel(name, null, null, null));
            }
            wizard.CurrentPage = wizard.Pages[0];

            wizard.SelectPage("InstallSettings");
            wizard.SelectPage("SelectFeatures");
            wizard.SelectPage("ConfirmFeatures");
            wizard.SelectPreviousPage();
            Assert.Equal("SelectFeatures", wizard.CurrentPage.Name);
            wizard.SelectPreviousPage();
            Assert.Equal("InstallSettings", wizard.CurrentPage.Name);
        }
    }
}
