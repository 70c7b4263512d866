// Stand-in for the Elvavex CMS framework: small models shared by the web parts.
namespace Elvavex.Web.Models
{
    /// <summary>The model a front component renders.</summary>
    public interface IComponentModel
    {
        /// <summary>True when there is nothing to show (visitors then get nothing where the config hides empty modules).</summary>
        bool IsEmpty { get; }
    }

    /// <summary>A model stored under a key (e.g. a filter kept in a cookie).</summary>
    public interface IKeyModel
    {
        string Key { get; set; }
    }

    public enum MessageLevel
    {
        Info,
        Failure,
    }
}

namespace Elvavex.Web
{
    /// <summary>The button a dialog was closed with.</summary>
    public enum ModalButtonType
    {
        Ok = 1,
        Cancel = 2,
        // A confirm answers Yes, an input Button1: both are the dialog's first button, the OK.
        Yes = Ok,
        Button1 = Ok,
    }
}
