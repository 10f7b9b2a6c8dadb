namespace ShellExtension.ContextMenu.Properties
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {

        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("ShellExtension.ContextMenu.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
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
        internal static string AddIgnore
        {
            get
            {
                return ResourceManager.GetString("AddIgnore", resourceCulture);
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

        internal static string FolderSync
        {
            get
            {
                return ResourceManager.GetString("FolderSync", resourceCulture);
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

        internal static string Lock
        {
            get
            {
                return ResourceManager.GetString("Lock", resourceCulture);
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
        internal static string RemoveIgnore
        {
            get
            {
                return ResourceManager.GetString("RemoveIgnore", resourceCulture);
            }
        }
        internal static string Resolve
        {
            get
            {
                return ResourceManager.GetString("Resolve", resourceCulture);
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

        internal static string Unlock
        {
            get
            {
                return ResourceManager.GetString("Unlock", resourceCulture);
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
