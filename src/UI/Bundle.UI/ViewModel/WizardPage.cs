/*
 * Every page or step the installer wizard can show, including its error pages.
 */
namespace Bundle.UI
{
    public enum WizardPage
    {
        InstallSettings,
        SelectFeatures,
        ConfirmFeatures,
        InstallProgress,
        ModifySettings,
        ConfirmCancel,
        ConfirmUninstall,
        ConfirmRepair,
        InstallComplete,
        UninstallComplete,
        Cancelled,
        IncompatiblePlatform,
        DowngradeDetected
    }
}
