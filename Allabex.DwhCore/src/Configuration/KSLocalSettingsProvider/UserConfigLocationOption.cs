/*
 * Location choices for user configuration, stored as uint: every option except Other contains
 * 0x20, the Company variants add 0x10, and bits 0x1–0x8 pick one version part.
 */
namespace Allabex.DwhCore.Configuration.KSLocalSettingsProvider
{
  internal enum UserConfigLocationOption : uint
  {
    Product = 0x20,
    Product_VersionMajor = 0x21,
    Product_VersionMinor = 0x22,
    Product_VersionBuild = 0x24,
    Product_VersionRevision = 0x28,
    Company_Product = 0x30,
    Company_Product_VersionMajor = 0x31,
    Company_Product_VersionMinor = 0x32,
    Company_Product_VersionBuild = 0x34,
    Company_Product_VersionRevision = 0x38,
    Other = 0x8000
  }
}
