/*
 * Generates C# for a view property that re-exposes an inherited member under a new name. When
 * ChangeType is "ChangeListItemType", the property is a List of a different item type and comes
 * with Add, Merge and AddRange helpers; otherwise it is a plain cast of the base value.
 * WriteVariableDeclaration writes the property, and WriteVariableInitializer writes the matching
 * constructor assignment. Every emitted line is prefixed with CurrentIndentationAmount spaces, and
 * each IncreaseTab is paired with a DecreaseTab, so the shared context ends at the level it
 * started.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.View.Node;

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class ChangeTypeVariableDeclarationNode : VelroLor.Grammar.View.Node.ChangeTypeVariableDeclarationNode
    {
        /// <summary>
        /// Returns an empty string because this node's output goes only through
        /// WriteVariableDeclaration and WriteVariableInitializer.
        /// </summary>
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return string.Empty;
        }

        public override void WriteVariableDeclaration(SourceCodeContext sourceCodeContext, TextWriter textWriter)
        {
            // Only this exact string selects the list form. Any other ChangeType, including null,
            // takes the plain cast branch.
            if (ChangeType == "ChangeListItemType")
            {
                textWriter.WriteLine();
                // Emits an XML doc block above the generated property, indented to the current
                // level.
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "///");
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) +
                                     "/// {0} getter and setter", NewPropertyName);
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "///");
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
                // The generated property uses `new` to hide the base member, and doubled braces
                // print a literal brace. For example, NewListItemType "Customer" and
                // NewPropertyName "Customers" give `public new List<Customer> Customers {`.
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) +
                                     "public new List<{0}> {1} {{", NewListItemType, NewPropertyName);
                sourceCodeContext.IncreaseTab();
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "get {");
                sourceCodeContext.IncreaseTab();

                // The generated getter returns null when the base list is null, since calling Cast
                // on a null source would throw.
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) +
                                     "if( base.{0} == null ) {{", VariableName);
                sourceCodeContext.IncreaseTab();
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "return null;");
                sourceCodeContext.DecreaseTab();
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "}");
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "else {");
                sourceCodeContext.IncreaseTab();
                // ToList builds a new list, so items added to the returned list never reach the
                // base list. For that reason the helpers below write to base directly. An element
                // that is not of NewListItemType throws InvalidCastException when the list is
                // built.
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) +
                                     "return base.{0}.Cast<{1}>().ToList();", VariableName, NewListItemType);
                sourceCodeContext.DecreaseTab();
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "}");

                sourceCodeContext.DecreaseTab();
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "}");
                // The setter casts each incoming item back to VariableType, the base list's item
                // type, before storing the list on base.
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) +
                                     "set {{ base.{0} = value.Cast<{1}>().ToList(); }}", VariableName, VariableType);

                sourceCodeContext.DecreaseTab();
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "}");

                textWriter.WriteLine();

                // The region groups helpers that change the base list itself rather than the copy
                // the getter returns.
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) +
                                     "#region {0} List Override Add/Merge Support", NewPropertyName);
                textWriter.WriteLine();

                // The method name joins NewPropertyName and NewListItemType. For example,
                // "Customers" and "Customer" give `AddCustomersCustomer( Object newCustomer )`.
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) +
                                     "public void Add{0}{1}( Object new{1} ) {{", NewPropertyName, NewListItemType);

                sourceCodeContext.IncreaseTab();
                // The untyped argument is cast to VariableType so it can be added to the base
                // list.
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) +
                                     "base.{0}.Add( ( {1} ) new{2} );", VariableName, VariableType, NewListItemType);

                sourceCodeContext.DecreaseTab();
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "}");

                textWriter.WriteLine();

                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) +
                                     "public void Merge{0}{1}( Object new{1} ) {{", NewPropertyName, NewListItemType);

                sourceCodeContext.IncreaseTab();
                // Same pattern as Add, but calls MergeViewElement on the base list with the cast
                // argument.
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) +
                                     "base.{0}.MergeViewElement( ( {1} ) new{2} );", VariableName, VariableType,
                    NewListItemType);

                sourceCodeContext.DecreaseTab();
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "}");

                textWriter.WriteLine();

                // AddRange takes a List of VariableType and casts every element before appending
                // it to the base list.
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) +
                                     "public void AddRange{0}{1}( List<{2}> new{1} ){{",
                    NewPropertyName, NewListItemType, VariableType);

                sourceCodeContext.IncreaseTab();
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) +
                                     "base.{0}.AddRange( new{1}.Cast<{2}>().ToList() );", VariableName, NewListItemType,
                    VariableType);

                sourceCodeContext.DecreaseTab();
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "}");
                textWriter.WriteLine();

                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "#endregion");
            }
            else
            {
                // The non-list form writes a plain `new` property of VariableType that reads and
                // writes the base member under NewPropertyName.
                textWriter.WriteLine();
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "///");
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) +
                                     "/// {0} getter and setter", NewPropertyName);
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "///");
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) +
                                     "public new {0} {1} {{", VariableType, NewPropertyName);
                sourceCodeContext.IncreaseTab();
                // For example, VariableType "Address" and VariableName "Home" give `get { return (
                // Address )base.Home; }`.
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) +
                                     "get {{ return ( {0} )base.{1}; }}", VariableType, VariableName);
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) +
                                     "set {{ base.{0} = value; }}", VariableName);
                sourceCodeContext.DecreaseTab();
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "}");
            }
        }

        /// <summary>
        /// The property only renames or recasts an inherited one and has no element id of its own,
        /// so there is no security check to write.
        /// </summary>
        public override void WriteApplySecurity(SourceCodeContext sourceCodeContext, TextWriter textWriter, string groupBaseClassName)
        {
        }

        /// <summary>
        /// Writes the constructor-side assignment that gives the new property a fresh instance.
        /// </summary>
        public override void WriteVariableInitializer(SourceCodeContext sourceCodeContext, TextWriter textWriter)
        {
            if (ChangeType == "ChangeListItemType")
            {
                // If NewListItemType appears in ViewElementDynamicTypes, the list is created as
                // `List<dynamic>`; otherwise it uses the item type itself.
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "{0} = new List<{1}>();", NewPropertyName,
                    sourceCodeContext.ViewElementContext.ViewElementDynamicTypes.Contains(NewListItemType)
                            ? "dynamic"
                            : NewListItemType);
            }
            else
            {
                // The non-list form needs VariableType to have a parameterless constructor,
                // because it emits `new VariableType()`.
                textWriter.WriteLine(new string(' ', sourceCodeContext.CurrentIndentationAmount) + "{0} = new {1}();", NewPropertyName, VariableType);
            }
        }
    }
}
