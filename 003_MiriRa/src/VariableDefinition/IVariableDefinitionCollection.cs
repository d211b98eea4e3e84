using System;
using System.Collections.Specialized;
using MiriRa.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.VariableDefinition
{
    /// <summary>
    /// A collection of variable definitions that reports its changes and can be cloned.
    /// AddVariableDefinition returns a copy with the item added, while DefineVariable and the
    /// Undefine methods return nothing.
    /// </summary>
    public interface IVariableDefinitionCollection: System.Collections.Generic.IEnumerable<IVariableDefinition>, IImmutableObject, ICloneable, INotifyCollectionChanged
    {
        /// <summary>
        /// Gets the variable from this collection using the provide string identifier
        /// </summary>
        /// <param name="variableName">A string identifier for the variable definition to lookup in the collection.  Typically this is the text
        /// typed into the rule</param>
        /// <returns>A found variable, or null if no such variable exists</returns>
        IVariableDefinition this[string variableName] { get; }

        /// <summary>
        /// Gets the searcher used to resolve member text against this collection.
        /// </summary>
        IVariableDefinitionCollectionSearcher Searcher { get; }
        /// <summary>
        /// Adds a variable definition to the collection
        /// </summary>
        /// <param name="variableDefinition">An instance of @see IVariableDefinition</param>
        /// <returns>A copy of the collection with the new item added</returns>
        IVariableDefinitionCollection AddVariableDefinition(IVariableDefinition variableDefinition);

        /// <summary>
        /// Creates and defines a new variable with a specified @see ITypeDefinition
        /// </summary>
        /// <param name="name">A string name of the variable.  Not recommended to use the value returned by this property unless confident in the string value</param>
        /// <param name="typeDefinition">An instance of @see ITypeDefinition</param>
        /// <param name="variableType">The definition specifiying the classification of the variable in an expression</param>
        void DefineVariable(string name, ITypeDefinition typeDefinition, VariableType variableType);

        /// <summary>
        /// Creates and defines a new variable with a specified @see ITypeDefinition and classification
        /// </summary>
        /// <param name="name">A string name of the variable.  Not recommended to use the value returned by this property unless confident in the string value</param>
        /// <param name="typeDefinition">An instance of @see ITypeDefinition</param>
        /// <param name="variableType">The definition specifiying the classification of the variable in an expression</param>
        /// <param name="classification">The classification of the variable (e.g. readonly)</param>
        void DefineVariable(string name, ITypeDefinition typeDefinition, VariableType variableType, VariableClassificationType classification);

        /// <summary>
        /// Gets a non-static variable in this collection by name
        /// </summary>
        /// <param name="variableName">The name of the variable.  Only compatible with non-static variables.</param>
        /// <returns>An instance of a variable's definition, or null</returns>
        IVariableDefinition GetNonStaticVariable(string variableName);

        /// <summary>
        /// Gets a variable in this collection by name, where that variable is only available when the expression is evaluated against a static definition
        /// </summary>
        /// <param name="variableName">The name of the variable</param>
        /// <returns>The variable's definition.</returns>
        IVariableDefinition GetStaticVariable(string variableName);

        /// <summary>
        /// Removes the defined variable from this variable definition collection
        /// </summary>
        /// <param name="variableName">The variable name of the defined variable that needs to be removed</param>
        void UndefineVariable(string variableName);

        /// <summary>
        /// Removes the defined variables from this variable definition collection
        /// </summary>
        /// <param name="predicate">The predicate selecting the defined variables that need to be removed</param>
        void UndefineVariables(Predicate<IVariableDefinition> predicate);
    }
}
