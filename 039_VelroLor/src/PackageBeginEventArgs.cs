/*
 * Names the package being started; the progress page shows DisplayName, falling back to PackageId
 * when it is null.
 */
namespace VelroLor
{
    public class PackageBeginEventArgs
    {
        public PackageBeginEventArgs(string packageId, string displayName)
        {
            PackageId = packageId;
            DisplayName = displayName;
        }

        public string PackageId { get; }
        public string DisplayName { get; }
    }
}
