/*
 * Read-only identity fields of an app package, with a bundle form that also lists the packages it
 * contains.
 */
namespace IXVEVO.Manageability.Core.Interfaces
{
    public interface IAppxInfo
    {
        string Name { get; }
        string FamilyName { get; }

        string FullName { get; }
        string Publisher { get; }
        string ResourceId { get; }
        string Version { get; }
        string Architecture { get; }
    }

    public interface IAppxBundleInfo : IAppxInfo
    {
        IAppxInfo[] AppxItems { get; }
    }
}
