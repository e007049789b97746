/*
 * The three ways a feature's display can be set.
 */
namespace Bundle.UI
{
    public enum FeatureDisplayType
    {
        Hidden,
        Expand,
        Collapse
    }
}
