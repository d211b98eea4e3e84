/*
 * Names the three install actions, valued 0, 1 and 2 by default.
 */
namespace VelroLor.ViewModels
{
    public enum InstallActionType
    {
        Install,

        Repair,

        Uninstall
    }
}
