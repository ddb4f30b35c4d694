/*
 * Contract that answers, for each Permission value, whether that permission is held.
 */
using Contract.Enum;

namespace Contract
{
    public interface IPermissionService
    {
        bool GetPermission(Permission permission);
    }
}
