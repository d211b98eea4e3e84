/*
 * Visitor with one Visit overload for each of four property classes; adding a property class needs
 * a new overload here and in every implementation.
 */
namespace MiriRa.Entity
{
    public interface IEntityDefinitionPropertyVisitor
    {
        void Visit(SimpleEntityDefinitionProperty simpleEntityDefinitionProperty);

        void Visit(ChildEntityDefinitionProperty childEntityDefinitionProperty);
 
        void Visit(ProcessEntityDefinitionProperty processEntityDefinitionProperty);

        void Visit(DataTransferEntityDefinitionProperty dataTransferEntityDefinitionProperty);
    }
}
