/*
 * Enum member names used as XML element names in authentication server replies; NavigationHelper
 * looks up Redirect by its ToString name.
 */
namespace Zaldalin.Solsavan.baseplayer.infrastructure.authwindow.response
{
    public class ResponseObject
    {
        #region Enumerations

        public enum AuthServerResponseNodes
        {
            Message, ErrorStatus, SessionID, CustomData, XapLocation, LicenseKey, Redirect
        }

        public enum AuthServerLAWSettingsNodes
        {
            Settings, Filename, Description
        }

        #endregion

    }
}
