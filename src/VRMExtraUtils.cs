/// <summary>
/// Display labels for the VRM meta enums, indexed by the enum values.
/// </summary>
public static class VRMExtraUtils
{
    public static readonly string[] AllowedUseLabel = { "Only Author", "Explicitly Licensed Person", "Everyone" };
    public static readonly string[] UsageLabel = { "Disallow", "Allow" };
    public static readonly string[] LicenseTypeLabel = { "Redistribution Prohibited", "CC0", "CC BY", "CC BY-NC", "CC BY-SA", "CC BY-NC-SA", "CC BY-ND", "CC BY-NC-ND", "Other" };
}
