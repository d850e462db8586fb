//------------------------------------------------------------------------------
// Strongly typed access to Resources.resx (designer style).
//------------------------------------------------------------------------------

namespace Cyteren.WinClient.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Cyteren.WinClient.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string FaxState_Busy
        {
            get { return ResourceManager.GetString("FaxState_Busy", resourceCulture); }
        }

        internal static string FaxState_Failed
        {
            get { return ResourceManager.GetString("FaxState_Failed", resourceCulture); }
        }

        internal static string FaxState_NoAnswer
        {
            get { return ResourceManager.GetString("FaxState_NoAnswer", resourceCulture); }
        }

        internal static string FaxState_NoFile
        {
            get { return ResourceManager.GetString("FaxState_NoFile", resourceCulture); }
        }

        internal static string FaxState_NoNumber
        {
            get { return ResourceManager.GetString("FaxState_NoNumber", resourceCulture); }
        }

        internal static string FaxState_Sent
        {
            get { return ResourceManager.GetString("FaxState_Sent", resourceCulture); }
        }

        internal static string Forms_MainForm_AuthenticationFailed_Text
        {
            get { return ResourceManager.GetString("Forms_MainForm_AuthenticationFailed_Text", resourceCulture); }
        }

        internal static string Forms_MainForm_AuthenticationFailed_Title
        {
            get { return ResourceManager.GetString("Forms_MainForm_AuthenticationFailed_Title", resourceCulture); }
        }

        internal static string Forms_MainForm_ConnectionBroken
        {
            get { return ResourceManager.GetString("Forms_MainForm_ConnectionBroken", resourceCulture); }
        }

        internal static string Forms_MainForm_IncomingCall_Text
        {
            get { return ResourceManager.GetString("Forms_MainForm_IncomingCall_Text", resourceCulture); }
        }

        internal static string Forms_MainForm_IncomingCall_Title
        {
            get { return ResourceManager.GetString("Forms_MainForm_IncomingCall_Title", resourceCulture); }
        }

        internal static string Forms_MainForm_NetworkFailureLogin
        {
            get { return ResourceManager.GetString("Forms_MainForm_NetworkFailureLogin", resourceCulture); }
        }

        internal static string Forms_MainForm_RceivedReset
        {
            get { return ResourceManager.GetString("Forms_MainForm_RceivedReset", resourceCulture); }
        }

        internal static string Forms_MainForm_ReconnectRequired_Text
        {
            get { return ResourceManager.GetString("Forms_MainForm_ReconnectRequired_Text", resourceCulture); }
        }

        internal static string Forms_MainForm_ReconnectRequired_Title
        {
            get { return ResourceManager.GetString("Forms_MainForm_ReconnectRequired_Title", resourceCulture); }
        }

        internal static string Forms_MainForm_SettingsFileInvalid_Text
        {
            get { return ResourceManager.GetString("Forms_MainForm_SettingsFileInvalid_Text", resourceCulture); }
        }

        internal static string Forms_MainForm_SettingsFileInvalid_Title
        {
            get { return ResourceManager.GetString("Forms_MainForm_SettingsFileInvalid_Title", resourceCulture); }
        }

        internal static string Forms_MainForm_SettingsLoadError_Text
        {
            get { return ResourceManager.GetString("Forms_MainForm_SettingsLoadError_Text", resourceCulture); }
        }

        internal static string Forms_MainForm_SettingsLoadError_Title
        {
            get { return ResourceManager.GetString("Forms_MainForm_SettingsLoadError_Title", resourceCulture); }
        }

        internal static string Forms_MainForm_SettingsWriteError_Text
        {
            get { return ResourceManager.GetString("Forms_MainForm_SettingsWriteError_Text", resourceCulture); }
        }

        internal static string Forms_MainForm_SettingsWriteError_Title
        {
            get { return ResourceManager.GetString("Forms_MainForm_SettingsWriteError_Title", resourceCulture); }
        }

        internal static string Forms_MainForm_TrayIcon_ToolTip_Connected
        {
            get { return ResourceManager.GetString("Forms_MainForm_TrayIcon_ToolTip_Connected", resourceCulture); }
        }

        internal static string Forms_MainForm_TrayIcon_ToolTip_Connecting
        {
            get { return ResourceManager.GetString("Forms_MainForm_TrayIcon_ToolTip_Connecting", resourceCulture); }
        }

        internal static string Forms_MainForm_TrayIcon_ToolTip_Disconnected
        {
            get { return ResourceManager.GetString("Forms_MainForm_TrayIcon_ToolTip_Disconnected", resourceCulture); }
        }

        internal static string Forms_MainForm_TrayIcon_ToolTip_Disconnecting
        {
            get { return ResourceManager.GetString("Forms_MainForm_TrayIcon_ToolTip_Disconnecting", resourceCulture); }
        }

        internal static string Forms_MainForm_TrayIcon_ToolTip_Error
        {
            get { return ResourceManager.GetString("Forms_MainForm_TrayIcon_ToolTip_Error", resourceCulture); }
        }

        internal static string Forms_MainForm_UnknownNumber
        {
            get { return ResourceManager.GetString("Forms_MainForm_UnknownNumber", resourceCulture); }
        }

        internal static string Forms_SettingsDialog_Invalid_LoginId
        {
            get { return ResourceManager.GetString("Forms_SettingsDialog_Invalid_LoginId", resourceCulture); }
        }

        internal static string Forms_SettingsDialog_Invalid_ServerAddress
        {
            get { return ResourceManager.GetString("Forms_SettingsDialog_Invalid_ServerAddress", resourceCulture); }
        }

        internal static string Forms_SettingsDialog_Invalid_ServerPort
        {
            get { return ResourceManager.GetString("Forms_SettingsDialog_Invalid_ServerPort", resourceCulture); }
        }

        internal static string Forms_SettingsDialog_Invalid_Title
        {
            get { return ResourceManager.GetString("Forms_SettingsDialog_Invalid_Title", resourceCulture); }
        }

        internal static string Forms_SettingsDialog_RepeatAction
        {
            get { return ResourceManager.GetString("Forms_SettingsDialog_RepeatAction", resourceCulture); }
        }

        internal static string Forms_SettingsDialog_SavePassowrd_Title
        {
            get { return ResourceManager.GetString("Forms_SettingsDialog_SavePassowrd_Title", resourceCulture); }
        }

        internal static string Forms_SettingsDialog_SavePassword_Text
        {
            get { return ResourceManager.GetString("Forms_SettingsDialog_SavePassword_Text", resourceCulture); }
        }

        internal static Icon icon_tray
        {
            get { return (Icon)ResourceManager.GetObject("icon_tray", resourceCulture); }
        }

        internal static Icon Icon_Test
        {
            get { return (Icon)ResourceManager.GetObject("Icon_Test", resourceCulture); }
        }

        internal static Icon icon_cyteren
        {
            get { return (Icon)ResourceManager.GetObject("icon_cyteren", resourceCulture); }
        }

        internal static Bitmap icon_prefs
        {
            get { return (Bitmap)ResourceManager.GetObject("icon_prefs", resourceCulture); }
        }

        internal static Bitmap icon_schnellwahl
        {
            get { return (Bitmap)ResourceManager.GetObject("icon_schnellwahl", resourceCulture); }
        }

        internal static Bitmap icon_hoerer_gruen
        {
            get { return (Bitmap)ResourceManager.GetObject("icon_hoerer_gruen", resourceCulture); }
        }
    }
}
