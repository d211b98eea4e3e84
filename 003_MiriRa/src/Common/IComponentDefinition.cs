namespace MiriRa.Common
{
    /// <summary>
    /// A named part of a library: a type, a model, a parameter type.
    /// </summary>
    public interface IComponentDefinition : INamespaceProvider
    {
    }
}
