/*
 * Four workspace notices that hold only AccountName and WorkspaceName; the class alone tells
 * ApiPoller which event to raise.
 */
using System.Xml;

namespace API.Response.Pipe
{
    public class UpdateWorkspace : WorkspacePipeMessage
    {
        public UpdateWorkspace(XmlNode pXml) : base(pXml)
        {
        }
    }

    public class NewWorkspace : WorkspacePipeMessage
    {
        public NewWorkspace(XmlNode pXml) : base(pXml)
        {
        }
    }

    /// <summary>
    /// Raised by ApiPoller as WorkspaceDeleted.
    /// </summary>
    public class DeleteLocalWorkspace : WorkspacePipeMessage
    {
        public DeleteLocalWorkspace(XmlNode pXml) : base(pXml)
        {
        }
    }

    /// <summary>
    /// Raised by ApiPoller as UserListUpdated.
    /// </summary>
    public class UpdateUserList : WorkspacePipeMessage
    {
        public UpdateUserList(XmlNode pXml) : base(pXml)
        {
        }
    }
}
