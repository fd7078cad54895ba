/*
 * Lists target versions, declared from Vs15_0 down to Vs10_0 in descending order.
 */
namespace DotVVM.Integration.VisualStudio.Common.Data
{
    public enum VisualStudioTargetVersions
    {
        Vs15_0,
        Vs14_0,
        Vs12_0,
        Vs11_0,
        Vs10_0,
    }
}
