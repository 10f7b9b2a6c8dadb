/*
 * Turns each Permissions/Permission element of a successful reply into a Permission struct, in
 * document order. ResponseFactory calls the two-argument constructor for non-success replies and
 * this three-argument one, with the Response node, for success; it catches any exception thrown
 * while parsing and returns a short-constructor error reply instead.
 */
using System.Collections.Generic;
using System.Xml;

namespace API.Response
{
    /// <summary>
    /// Parses permission entries; stays empty when the reply is not Success.
    /// </summary>
    public class GetPermissions : Response
    {
        /// <summary>
        /// Created at declaration so both constructors leave a non-null, possibly empty list;
        /// PermissionApi returns this same list object to its callers.
        /// </summary>
        public List<Permission.Permission> Permissions { get; private set; } = new List<Permission.Permission>();

        public GetPermissions(Status pStatus, string pMessage) : base(pStatus, pMessage)
        {
        }

        public GetPermissions(Status pStatus, string pMessage, XmlNode pXml) : base(pStatus, pMessage)
        {
            // The path is relative to the Response node, so a reply with no Permissions element
            // gives an empty list rather than an error.
            foreach (XmlNode objPermissionNode in pXml.SelectNodes("Permissions/Permission"))
            {
                // Missing or unparseable boolean values default to false, so a permission is
                // denied unless stated.
                bool bAllowInvite = false;
                // bool.TryParse ignores case and surrounding whitespace, so "TRUE" parses, while
                // "1", "yes" or a missing node (null) fail and keep false.
                if (bool.TryParse(objPermissionNode.SelectSingleNode("AllowInvite")?.InnerText, out bool allowInvite))
                {
                    bAllowInvite = allowInvite;
                }
                bool bAllowFolderLink = false;
                if (bool.TryParse(objPermissionNode.SelectSingleNode("AllowFolderLink")?.InnerText, out bool allowFolderLink))
                {
                    bAllowFolderLink = allowFolderLink;
                }
                bool bAllowWidget = false;
                if (bool.TryParse(objPermissionNode.SelectSingleNode("AllowWidget")?.InnerText, out bool allowWidget))
                {
                    bAllowWidget = allowWidget;
                }
                bool bAllowEmail2Folder = false;
                if (bool.TryParse(objPermissionNode.SelectSingleNode("AllowEmail2Folder")?.InnerText, out bool allowEmail2Folder))
                {
                    bAllowEmail2Folder = allowEmail2Folder;
                }

                // Email, Path, Access and Status are required children; a missing one throws
                // during parsing.
                var objPermission = new Permission.Permission
                {
                    Email = objPermissionNode.SelectSingleNode("Email").InnerText,
                    RelativePath = objPermissionNode.SelectSingleNode("Path").InnerText,
                    AllowInvite = bAllowInvite,
                    AccessType = objPermissionNode.SelectSingleNode("Access").InnerText,
                    AllowFolderLink = bAllowFolderLink,
                    AllowWidget = bAllowWidget,
                    AllowEmail2Folder = bAllowEmail2Folder,
                    Status = objPermissionNode.SelectSingleNode("Status").InnerText
                };

                // Duplicate entries are kept; nothing here merges or removes them.
                Permissions.Add(objPermission);
            }
        }
    }
}
