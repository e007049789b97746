/*
 * Whether the default or a custom set of features is installed.
 */
namespace Bundle.UI
{
    public enum InstallationType
    {
        Default,
        Custom
    }
}
