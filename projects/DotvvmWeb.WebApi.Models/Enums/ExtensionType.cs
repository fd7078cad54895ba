/*
 * Lists extension release channels numbered from 3; Default is an alias equal to Stable.
 */
namespace DotvvmWeb.WebApi.Models.Enums
{
    public enum ExtensionType
    {
        Stable = 3,
        PreRelease = 4,
        NightBuild = 5,
        Default = Stable
    }
}
