/*
 * Package kinds the bundle can contain, one per installer format.
 */
namespace Bundle.UI
{
    public enum PackageType
    {
        EXE,
        MSI,
        MSP,
        MSU
    }
}
