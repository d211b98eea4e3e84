/*
 * Names the three file-level changes a batch can record: add, delete and edit.
 */
namespace Renravel.Dal.Interface.DataCarrier
{
    public enum BatchFileChangeType
    {
        Add,

        Delete,

        Edit
    }
}
