namespace Messaging.Enum
{
    /// <summary>
    /// Status of a reply. Numbered as HTTP status codes where one fits; Success and OK are the same
    /// value, so a reply built with either compares equal to both (and to StatusResponse.OK).
    /// </summary>
    public enum ResponseCode
    {
        OK = 200,
        Success = OK,
        NoAccess = 401,
        Forbidden = 403,
        NotFound = 404,
        Conflict = 409,
        Locked = 423,
        InternalServerError = 500,
        PartyIsUnavailable = 503,
        DISK_FULL = 507,
        PathDoesntExist = 1001,
        PathAlreadyExist = 1002,
        DirectoryNotFound = 1003,
        FILE_NOT_FOUND = 1004,
        InvalidBackup = 1005,
        DBError = 1006
    }
}
