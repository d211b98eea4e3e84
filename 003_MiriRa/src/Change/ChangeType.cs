/*
 * Kinds of recorded change, add, update, delete and undo; None is zero.
 */
namespace MiriRa.Change
{
  public enum ChangeType
  {
    None = 0,
    Add = 1,
    Update = 2,
    Delete = 3,
    Undo = 4
  }
}
