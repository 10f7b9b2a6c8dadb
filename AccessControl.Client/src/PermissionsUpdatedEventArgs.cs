/*
 * Carries the outcome of a permission update as new, updated and removed lists, which
 * PermissionsUpdatedEventArgs hands to Changed subscribers.
 */
using System;
using System.Collections.Generic;

namespace AccessControl.Client
{
    public struct PermissionUpdateResult
    {
        public List<PermissionInfo> New;
        /// <summary>
        /// Also holds unchanged child entries that AlterResult adds.
        /// </summary>
        public List<AddOrUpdateResult> Updated;
        public List<PermissionInfo> Removed;
    }
}

namespace AccessControl.Client.Path
{
    public class PermissionsUpdatedEventArgs : EventArgs
    {
        public PermissionUpdateResult Result { get; private set; }

        public PermissionsUpdatedEventArgs(PermissionUpdateResult result)
        {
            Result = result;
        }
    }
}
