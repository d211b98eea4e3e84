namespace MiriRa.Taxonomy
{
    public enum TagType
    {
        Default,
        Category
    }
}
