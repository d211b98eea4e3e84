/*
 * Names the action to apply to a row: none, insert, update or delete.
 */
namespace VelroLor.DataMaintenance.Interface
{
    public enum RowOperation
    {
        NoOp,
        Insert,
        Update,
        Delete,
    }
}
