using System;

namespace SoldeLor.Messaging.Enum
{
    //Enum para definir os tipos de update do workspace
    public enum WorkspaceUpdatedType
    {
        /// <summary>
        /// Members take values by position, so DataUpdated is 0; inserting earlier shifts the rest.
        /// </summary>
        DataUpdated,
        Lock,
        UnLock,
        PermissionsUpdated
    }
}
