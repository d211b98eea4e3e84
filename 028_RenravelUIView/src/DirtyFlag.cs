namespace Renravel.UI.View
{
    /// <summary>
    /// Set when models were changed outside their editors (e.g. by a refactoring), so the project counts as changed.
    /// </summary>
    public class DirtyFlag
    {
        public static DirtyFlag Current { get; } = new DirtyFlag();

        public bool IsDirty { get; private set; }

        public void MarkAsDirty() => IsDirty = true;
    }
}
