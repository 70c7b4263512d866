namespace Elvavex.WebModules.Configs;

/// <summary>
/// Verze antibota
/// </summary>
public enum AntibotType
{
    /// <summary>
    /// Bez anbotu
    /// </summary>
    None,
    /// <summary>
    /// Standardní antibot
    /// </summary>
    Default,
    /// <summary>
    /// Antibot z cloudu Google reCaptcha v3
    /// </summary>
    ReCaptchaV3
}
