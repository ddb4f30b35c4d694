/*
 * Lists the permissions that IPermissionService.GetPermission can be asked about, numbered from
 * zero by default.
 */
namespace Contract.Enum
{
    public enum Permission
    {
        AccessStorage,
        AccessWifi,
        AccessNetwork
    }
}
