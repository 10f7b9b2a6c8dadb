/*
 * Names the four states an Acl record can be in; the default value is Active.
 */
namespace DB.Client
{
    public enum AclState
    {
        Active,
        Inactive,
        Suspended,
        Accepted
    }
}
