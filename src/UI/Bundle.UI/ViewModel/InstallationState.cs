/*
 * Stages of an installation, from start-up through detection to its outcome.
 */
namespace Bundle.UI
{
    public enum InstallationState
    {
        Initializing,
        DetectedAbsent,
        DetectedPresent,
        DetectedNewer,
        Applying,
        Applied,
        Failed
    }
}
