/*
 * Names nine kinds of virtual drive; the default value is AutoDetect.
 */
namespace DB.Client
{
    public enum VirtualDriveType
    {
        AutoDetect, 
        Directory, 
        EncFS,
        SolFS,
        SolFSV5,
        SolFSForMac,
        WebDAV,
        SparseForMac,
        ExternalDrive
    }
}
