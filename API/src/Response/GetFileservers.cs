/*
 * Parses a successful fileserver-list reply into Fileserver objects. The XML constructor walks
 * every Fileservers/Fileserver node under the Response element and reads its text, numbers, flags
 * and URLs. Numbers and flags that are absent or unparsable get defaults, and one Fileserver is
 * appended per node. The two-argument constructor, used for non-success replies, leaves the list
 * empty. Fileserver cannot be changed from outside and compares by label, name and storage node
 * only.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace API.Response
{
    public class GetFileservers : Response
    {
        public List<Fileserver> Fileservers = new List<Fileserver>();

        /// <summary>
        /// Used by ResponseFactory and Sender for error replies; Fileservers stays an empty list,
        /// never null.
        /// </summary>
        public GetFileservers(Status pStatus, string pMessage) : base(pStatus, pMessage)
        {
        }

        public GetFileservers(Status pStatus, string pMessage, XmlNode pXml) : base(pStatus, pMessage)
        {
            // Each Fileserver node must contain the text and URL children read below, or
            // SelectSingleNode returns null and the parse throws; missing numbers and flags take
            // their defaults.
            foreach (XmlNode objFileserverNode in pXml.SelectNodes("Fileservers/Fileserver"))
            {
                string strName = objFileserverNode.SelectSingleNode("Name").InnerText;
                string strLabel = objFileserverNode.SelectSingleNode("Label").InnerText;
                // StorageNode keeps only the host of StorageApiUrl, without scheme, port or path;
                // a relative or malformed URL throws UriFormatException here.
                string strNode = new Uri(objFileserverNode.SelectSingleNode("StorageApiUrl").InnerText).Host;
                string strInstallStatus = objFileserverNode.SelectSingleNode("InstallStatus").InnerText;
                // Quota falls back to 1024 when the element is absent, because the
                // null-conditional gives null and TryParse fails. It also falls back when the text
                // is not an integer, such as "abc". The text "2048" gives 2048.
                int intQuota = 1024;
                if (int.TryParse(objFileserverNode.SelectSingleNode("Quota")?.InnerText, out int quota))
                {
                    intQuota = quota;
                }
                // Same pattern, with a fallback of 512.
                int intQuotaWarningLevel = 512;
                if (int.TryParse(objFileserverNode.SelectSingleNode("QuotaWarningLevel")?.InnerText, out int quotaWarningLevel))
                {
                    intQuotaWarningLevel = quotaWarningLevel;
                }
                // Flags default to true; bool.TryParse accepts only true or false in any letter
                // case, so "1" or "yes" also leave the default.
                bool bSendUserList = true;
                if (bool.TryParse(objFileserverNode.SelectSingleNode("SendUserList")?.InnerText, out bool sendUserList))
                {
                    bSendUserList = sendUserList;
                }
                bool bOpenEmail2Folder = true;
                if (bool.TryParse(objFileserverNode.SelectSingleNode("OpenEmail2Folder")?.InnerText, out bool openEmail2Folder))
                {
                    bOpenEmail2Folder = openEmail2Folder;
                }
                string strOwnerEmail = objFileserverNode.SelectSingleNode("OwnerEmail").InnerText;
                // The storage URL is parsed a second time to keep the full Uri alongside the host
                // taken above.
                Uri objStorageApiUrl = new Uri(objFileserverNode.SelectSingleNode("StorageApiUrl").InnerText);
                Uri objWebDAVUrl = new Uri(objFileserverNode.SelectSingleNode("WebDAVUrl").InnerText);

                Fileservers.Add(new Fileserver(strLabel, strName, strNode, intQuota, intQuotaWarningLevel, strInstallStatus, bSendUserList, strOwnerEmail, bOpenEmail2Folder, objStorageApiUrl, objWebDAVUrl));
            }
        }

        public class Fileserver : IEquatable<Fileserver>
        {
            public string Label { get; private set; }
            public string Name { get; private set; }
            public string StorageNode { get; private set; }
            public int Quota { get; private set; }
            public int QuotaWarningLevel { get; private set; }
            public string InstallStatus { get; private set; }
            public bool SendUserList { get; private set; }
            public string OwnerEmail { get; private set; }
            public bool OpenEmail2Folder { get; private set; }
            public Uri StorageApiUrl { get; private set; }
            public Uri WebDAVUrl { get; private set; }

            public Fileserver(string pLabel, string pName, string pNode, int pQuota, int pQuotaWarningLevel, string pInstallStatus,
                bool pSendUserList, string pOwnerEmail, bool pOpenEmail2Folder, Uri pStorageApiUrl, Uri pWebDAVUrl)
            {
                Label = pLabel;
                Name = pName;
                StorageNode = pNode;
                Quota = pQuota;
                QuotaWarningLevel = pQuotaWarningLevel;
                InstallStatus = pInstallStatus;
                SendUserList = pSendUserList;
                OwnerEmail = pOwnerEmail;
                OpenEmail2Folder = pOpenEmail2Folder;
                StorageApiUrl = pStorageApiUrl;
                WebDAVUrl = pWebDAVUrl;
            }

            /// <summary>
            /// Two servers are equal when Label, Name and StorageNode match by ordinal comparison.
            /// Quota, flags, owner and URLs are ignored, so List.Contains or a HashSet treats a
            /// server with changed settings as the same one.
            /// </summary>
            public bool Equals(Fileserver other)
            {
                if (other == null)
                    return false;

                if (ReferenceEquals(this, other))
                    return true;

                return Label.Equals(other.Label) && Name.Equals(other.Name) && StorageNode.Equals(other.StorageNode);
            }

            /// <summary>
            /// Hashes the same three fields that Equals compares, so equal servers hash alike; null
            /// or empty strings count as 0. string.GetHashCode can differ between processes, so
            /// these values are not stable across runs.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = 216613626;
                int hName = (string.IsNullOrEmpty(Name)) ? 0 : Name.GetHashCode();
                int hLabel = (string.IsNullOrEmpty(Label)) ? 0 : Label.GetHashCode();
                int hStorageNode = (string.IsNullOrEmpty(StorageNode)) ? 0 : StorageNode.GetHashCode();

                // Multiplication binds tighter than XOR, so each step multiplies the running value
                // by 16777619 and then XORs in the next field; overflow wraps silently in the
                // default unchecked context.
                return (((hash * 16777619) ^ hName) * 16777619 ^ hLabel) * 16777619 ^ hStorageNode;
            }
        }
    }
}
