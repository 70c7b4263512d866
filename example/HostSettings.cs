namespace Elvavex.WebModules.Example;

/// <summary>
/// The site served, and whether requests are an administrator's (sign-in is not rebuilt here:
/// the settings Elvavex:Admin and Elvavex:SysAdmin decide).
/// </summary>
public record HostSettings(string SiteName, bool Admin, bool SysAdmin);
