namespace ShellExtension.ContextMenu.Properties
{
    public class LocalizedStrings
    {
        static System.Resources.ResourceManager objResourceMan;

        static System.Globalization.CultureInfo resourceCulture;

        static string strLanguage;

        internal LocalizedStrings()
        {
        }

        public static string Language
        {
            get
            {
                if (!string.IsNullOrEmpty(strLanguage))
                {
                    return strLanguage;
                }

                string sLanguage = null;

                if (string.IsNullOrEmpty(sLanguage))
                {
                    try
                    {
                        sLanguage = (string)Microsoft.Win32.Registry.CurrentUser.OpenSubKey(string.Format(@"Software\{0}", BelnoZo.Branding.BrandSettings.AppDisplayName.Replace((char)160, ' '))).GetValue(@"Language");
                    }
                    catch (System.Exception)
                    {
                        sLanguage = null;
                    }
                }
                if (string.IsNullOrEmpty(sLanguage))
                {
                    sLanguage = "en-US";
                }
                strLanguage = sLanguage;
                return sLanguage;
            }
        }

        static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                resourceCulture = new System.Globalization.CultureInfo(Language);
                if (object.ReferenceEquals(objResourceMan, null)
                || object.ReferenceEquals(resourceCulture, null))
                {
                    System.Resources.ResourceManager resourceMan = null;
                    try
                    {
                        resourceMan = new System.Resources.ResourceManager("ShellExtension.ContextMenu.Properties.Resources_" + Language, typeof(LocalizedStrings).Assembly);
                        resourceMan.GetString("Invite", resourceCulture);
                    }
                    catch
                    {
                        resourceMan = new System.Resources.ResourceManager("ShellExtension.ContextMenu.Properties.Resources", typeof(LocalizedStrings).Assembly);
                    }
                    objResourceMan = resourceMan;
                }
                return objResourceMan;
            }
        }

        public static string getString(string pKey)
        {
            return ResourceManager.GetString(pKey, resourceCulture);
        }

        internal static string AddFileserver
        {
            get
            {
                return ResourceManager.GetString("AddFileserver", resourceCulture);
            }
        }

        internal static string AddFileserverHelpString
        {
            get
            {
                return ResourceManager.GetString("AddFileserverHelpString", resourceCulture);
            }
        }

        internal static string Connect
        {
            get
            {
                return ResourceManager.GetString("Connect", resourceCulture);
            }
        }

        internal static string ConnectHelpString
        {
            get
            {
                return ResourceManager.GetString("ConnectHelpString", resourceCulture);
            }
        }

        internal static string Disconnect
        {
            get
            {
                return ResourceManager.GetString("Disconnect", resourceCulture);
            }
        }

        internal static string DisconnectHelpString
        {
            get
            {
                return ResourceManager.GetString("DisconnectHelpString", resourceCulture);
            }
        }

        internal static string GetLink
        {
            get
            {
                return ResourceManager.GetString("GetLink", resourceCulture);
            }
        }

        internal static string GetLinkHelpString
        {
            get
            {
                return ResourceManager.GetString("GetLinkHelpString", resourceCulture);
            }
        }

        internal static string Invite
        {
            get
            {
                return ResourceManager.GetString("Invite", resourceCulture);
            }
        }

        internal static string InviteHelpString
        {
            get
            {
                return ResourceManager.GetString("InviteHelpString", resourceCulture);
            }
        }

        internal static string DorneVioTools
        {
            get
            {
                return ResourceManager.GetString("DorneVioTools", resourceCulture);
            }
        }

        internal static string DorneVioToolsHelpString
        {
            get
            {
                return ResourceManager.GetString("DorneVioToolsHelpString", resourceCulture);
            }
        }

        internal static string OpenDashboard
        {
            get
            {
                return ResourceManager.GetString("OpenDashboard", resourceCulture);
            }
        }

        internal static string OpenDashboardHelpString
        {
            get
            {
                return ResourceManager.GetString("OpenDashboardHelpString", resourceCulture);
            }
        }

        internal static string SendFileLink
        {
            get
            {
                return ResourceManager.GetString("SendFileLink", resourceCulture);
            }
        }

        internal static string SendFileLinkHelpString
        {
            get
            {
                return ResourceManager.GetString("SendFileLinkHelpString", resourceCulture);
            }
        }

        internal static string SendFolderLink
        {
            get
            {
                return ResourceManager.GetString("SendFolderLink", resourceCulture);
            }
        }

        internal static string SendFolderLinkHelpString
        {
            get
            {
                return ResourceManager.GetString("SendFolderLinkHelpString", resourceCulture);
            }
        }

        internal static string SetNotification
        {
            get
            {
                return ResourceManager.GetString("SetNotification", resourceCulture);
            }
        }

        internal static string SetNotificationHelpString
        {
            get
            {
                return ResourceManager.GetString("SetNotificationHelpString", resourceCulture);
            }
        }

        internal static string ShareWithClient
        {
            get
            {
                return ResourceManager.GetString("ShareWithClient", resourceCulture);
            }
        }

        internal static string ShareWithClientHelpString
        {
            get
            {
                return ResourceManager.GetString("ShareWithClientHelpString", resourceCulture);
            }
        }

        internal static string SyncNow
        {
            get
            {
                return ResourceManager.GetString("SyncNow", resourceCulture);
            }
        }

        internal static string SyncNowHelpString
        {
            get
            {
                return ResourceManager.GetString("SyncNowHelpString", resourceCulture);
            }
        }

        internal static System.Drawing.Icon Team
        {
            get
            {
                object obj = ResourceManager.GetObject("Team", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static string Upgrade
        {
            get
            {
                return ResourceManager.GetString("Upgrade", resourceCulture);
            }
        }

        internal static string UpgradeHelpString
        {
            get
            {
                return ResourceManager.GetString("UpgradeHelpString", resourceCulture);
            }
        }
    }
}
