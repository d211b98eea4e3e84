/*
 * Builds the C# source of a model class for one read-only entity declaration and saves it as a
 * file. OutputModelClassFile works out the target path and hands the node to GenerateSource.
 * GenerateSource appends every part of the class to a single StringWriter in a fixed order:
 * usings, namespace, class header, constructors, properties, query methods, equality and Store.
 * Each Write helper pads its lines with the SourceCodeContext's CurrentIndentationAmount and nests
 * deeper by calling IncreaseTab and DecreaseTab on a CreateCopy result. The generated data access
 * goes through a class named after the entity with "Repository" appended.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Entity.Node;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VelroLor.Grammar.Entity.CSharp.Writer
{
    /// <summary>
    /// Stateless and static. The using, namespace and closing-brace writers called in
    /// GenerateSource are not declared here, so they come from BaseModelWriter.
    /// </summary>
    public class ReadOnlyEntityModelWriter : BaseModelWriter
    {
        /// <summary>
        /// Entry point for one entity. The file's whole text is built in memory first and then
        /// written in a single FileWriter.Write call, so a failure during generation writes
        /// nothing.
        /// </summary>
        public static void OutputModelClassFile(
            SourceCodeContext sourceCodeContext, ReadOnlyEntityDeclarationNode readOnlyEntityDeclarationNode)
        {
            // The path is the output root, then Library, the library name, Model and the entity
            // name with .cs, joined with backslashes. For example, with OutputPath "C:\out", a
            // GetLibraryName result of "Sales" and an entity named "Customer", the path is
            // "C:\out\Library\Sales\Model\Customer.cs". The build's IsImplementation flag is
            // passed to GetLibraryName and can change which library folder is chosen.
            var outputFilePath = string.Format(
                    @"{0}\Library\{1}\Model\{2}.cs",
                    sourceCodeContext.OutputPath,
                    readOnlyEntityDeclarationNode.QualifiedNameNode.GetLibraryName(sourceCodeContext.Build.IsImplementation),
                    readOnlyEntityDeclarationNode.QualifiedNameNode.Name);
            var sourceCode = GenerateSource(sourceCodeContext, readOnlyEntityDeclarationNode);

            FileWriter.Write(outputFilePath, sourceCode);
        }

        /// <summary>
        /// The call order here is the layout of the generated file. The opening writers (usings,
        /// namespace, class) must run before any member, and the two closing writers must run last
        /// and in reverse order, so the braces nest correctly.
        /// </summary>
        private static string GenerateSource(
            SourceCodeContext sourceCodeContext, ReadOnlyEntityDeclarationNode readOnlyEntityDeclarationNode)
        {
            // Every helper appends to this one writer, so the result is simply the concatenation
            // of their output in call order.
            StringWriter stringWriter = new StringWriter();

            WriteUsingSection(stringWriter, sourceCodeContext, readOnlyEntityDeclarationNode.QualifiedNameNode.Namespace, readOnlyEntityDeclarationNode.QualifiedNameNode.Name);
            WriteNamespace(stringWriter, readOnlyEntityDeclarationNode.QualifiedNameNode.Namespace);
            // WriteClassDefinition adds one tab to its own copy of the context, which places the
            // class header one level inside the namespace.
            WriteClassDefinition(stringWriter, sourceCodeContext, readOnlyEntityDeclarationNode.QualifiedNameNode.Name);

            // Members are written with a separate context, so the outer context keeps its
            // indentation for the class closing brace below.
            SourceCodeContext innerSourceCodeContext = sourceCodeContext.CreateCopy();

            // The two tabs place members one level inside the class header, which is itself one
            // level inside the namespace.
            innerSourceCodeContext.IncreaseTab();
            innerSourceCodeContext.IncreaseTab();

            WriteDefaultConstructor(stringWriter, innerSourceCodeContext, readOnlyEntityDeclarationNode.QualifiedNameNode.Name);
            WriteBoolParameterConstructor(stringWriter, innerSourceCodeContext, readOnlyEntityDeclarationNode);
            WriteClassProperties(
                stringWriter, innerSourceCodeContext, readOnlyEntityDeclarationNode.ReadOnlyEntityDeclarationBodyNode.VariableDeclarationNodes);
            // Only the cloneable subset of variable declarations is passed here, while the
            // properties above take the full VariableDeclarationNodes list.
            WriteNullableSupport(
                stringWriter, innerSourceCodeContext, readOnlyEntityDeclarationNode.ReadOnlyEntityDeclarationBodyNode.CloneableVariableDeclarationNodes);
            // The camel-cased entity name becomes the range variable in the generated LINQ query.
            // For "Customer" it is the customer name from ToCamelCase.
            WriteLoadMethod(
                    stringWriter,
                    innerSourceCodeContext,
                    readOnlyEntityDeclarationNode.QualifiedNameNode.Name,
                    readOnlyEntityDeclarationNode.QualifiedNameNode.Name.ToCamelCase());
            WriteLoadHistoricVersionMethod(
                stringWriter, innerSourceCodeContext, readOnlyEntityDeclarationNode.QualifiedNameNode.Name);
            WriteComplexQuerySupport(
                stringWriter, innerSourceCodeContext, readOnlyEntityDeclarationNode.QualifiedNameNode.Name);
            // This is the only member writer that takes no entity name, because the Equals
            // signature it emits does not depend on the entity.
            WriteEqualitySupport(stringWriter, innerSourceCodeContext);
            WriteQueryAllMethod(
                stringWriter, innerSourceCodeContext, readOnlyEntityDeclarationNode.QualifiedNameNode.Name);
            WriteStoreMethod(
                stringWriter, innerSourceCodeContext, readOnlyEntityDeclarationNode.QualifiedNameNode.Name);

            // This writer gets the outer context rather than the doubly indented one, matching the
            // context WriteClassDefinition was given, so the closing brace lines up with the class
            // header.
            WriteClassClosingBrace(stringWriter, sourceCodeContext);
            WriteNamespaceClosingBrace(stringWriter);

            return stringWriter.ToString();
        }

        /// <summary>
        /// Emits the class header, deriving from ReadOnlyEntity, followed by a blank line. The tab
        /// is added on a copy, so the caller's indentation is left as it was.
        /// </summary>
        private static void WriteClassDefinition(
            StringWriter stringWriter, SourceCodeContext sourceCodeContext, string entityName)
        {
            SourceCodeContext innerSourceCodeContext = sourceCodeContext.CreateCopy();

            innerSourceCodeContext.IncreaseTab();
            // Because format arguments are supplied, the literal opening brace must be written as
            // {{. For "Customer" the output is "public class Customer : ReadOnlyEntity {".
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "public class {0} : ReadOnlyEntity {{", entityName);
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits a constructor taking a bool. When the bool is false, it creates fresh helper
        /// objects for the special-typed fields. The constructor body sits one tab in, and the
        /// assignments two tabs in.
        /// </summary>
        private static void WriteBoolParameterConstructor(
            StringWriter stringWriter, SourceCodeContext sourceCodeContext, ReadOnlyEntityDeclarationNode readOnlyEntityDeclarationNode)
        {
            SourceCodeContext innerSourceCodeContext = sourceCodeContext.CreateCopy();

            // The {0} placeholder needs {{ for the brace. The next line has no format arguments,
            // so its single brace is written as is.
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                "public {0}( bool skipInitialization ) {{", readOnlyEntityDeclarationNode.QualifiedNameNode.Name);
            innerSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                "if( !skipInitialization ) {");
            innerSourceCodeContext.IncreaseTab();

            // Each currency variable gets a field named "_" plus its camel-cased name, built with
            // the node's own CSharpDataType. A variable TotalPrice therefore yields "_totalPrice =
            // new T();", where T is that node's CSharpDataType.
            foreach (VariableDeclarationNode variableDeclarationNode in readOnlyEntityDeclarationNode.ReadOnlyEntityDeclarationBodyNode.CurrencyVariableDeclarationNodes)
            {
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                    "_{0} = new {1}();", variableDeclarationNode.VariableName.ToCamelCase(), variableDeclarationNode.CSharpDataType);
            }

            foreach (VariableDeclarationNode variableDeclarationNode in readOnlyEntityDeclarationNode.ReadOnlyEntityDeclarationBodyNode.NullableDateVariableDeclarationNodes)
            {
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                    "_{0} = new NullableDate();", variableDeclarationNode.VariableName.ToCamelCase());
            }

            // Only decimal variables whose type is marked optional are initialised. Non-optional
            // decimals get no line here.
            foreach (VariableDeclarationNode variableDeclarationNode in readOnlyEntityDeclarationNode.ReadOnlyEntityDeclarationBodyNode.DecimalVariableDeclarationNodes.Where(
                vdn => vdn.VariableDataTypeQualifiedNameNode.MarkedAsOptional))
            {
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                    "_{0} = new NullableDecimal();", variableDeclarationNode.VariableName.ToCamelCase());
            }

            foreach (VariableDeclarationNode variableDeclarationNode in readOnlyEntityDeclarationNode.ReadOnlyEntityDeclarationBodyNode.NullableIntegerVariableDeclarationNodes)
            {
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                    "_{0} = new NullableInteger();", variableDeclarationNode.VariableName.ToCamelCase());
            }

            // Unlike the other loops, sequence variables are assigned by their plain VariableName,
            // with no underscore prefix and no camel casing.
            foreach (VariableDeclarationNode variableDeclarationNode in readOnlyEntityDeclarationNode.ReadOnlyEntityDeclarationBodyNode.SequenceVariableDeclarationNodes)
            {
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                    "{0} = new Sequence();", variableDeclarationNode.VariableName);
            }

            // The two DecreaseTab calls undo the two IncreaseTab calls above. The first closes the
            // if block and the second closes the constructor. If there are no special-typed
            // variables, an empty if block is still emitted.
            innerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
            innerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Each declared variable becomes a public auto-property using its C# data type and
        /// variable name. An empty list produces only the trailing blank line.
        /// </summary>
        private static void WriteClassProperties(
            StringWriter stringWriter, SourceCodeContext sourceCodeContext, List<VariableDeclarationNode> variableDeclarationNodes)
        {
            foreach (VariableDeclarationNode variableDeclarationNode in variableDeclarationNodes)
            {
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) +
                    "public {0} {1} {{ get; set; }}", variableDeclarationNode.CSharpDataType, variableDeclarationNode.VariableName);
            }

            stringWriter.WriteLine();
        }

        private static void WriteNullablePropertyMapping(
            StringWriter stringWriter, SourceCodeContext sourceCodeContext, VariableDeclarationNode variableDeclarationNode)
        {
            SourceCodeContext innerSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                "public {0}? Db{1} {{",
                SyntaxReplacer.PerformKeywordReplacements(variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name), variableDeclarationNode.VariableName);
            innerSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "set {");
            innerSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "if ( value != null ) {");
            innerSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                "_{0}.Raw{1} = value;", 
                variableDeclarationNode.VariableName.ToCamelCase(), variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name);
            innerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
            innerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
            innerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
            stringWriter.WriteLine();
        }

        private static void WriteCurrencyPropertyMapping(
            StringWriter stringWriter, SourceCodeContext sourceCodeContext, VariableDeclarationNode variableDeclarationNode)
        {
            SourceCodeContext innerSourceCodeContext = sourceCodeContext.CreateCopy();

            if (variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional)
            {
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                    "public Decimal? Db{0} {{", variableDeclarationNode.VariableName);
                innerSourceCodeContext.IncreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "set {");
                innerSourceCodeContext.IncreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "if ( value != null ) {");
                innerSourceCodeContext.IncreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                    "_{0}.RawDecimal = value;", variableDeclarationNode.VariableName.ToCamelCase());
                innerSourceCodeContext.DecreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
                innerSourceCodeContext.DecreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
                innerSourceCodeContext.DecreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
                stringWriter.WriteLine();

                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                    "public int? {0}CurrencyDefinitionId {{", variableDeclarationNode.VariableName);
                innerSourceCodeContext.IncreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "set {");
                innerSourceCodeContext.IncreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "if ( value != null ) {");
                innerSourceCodeContext.IncreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                    "_{0}.Id = value.GetValueOrDefault();", variableDeclarationNode.VariableName.ToCamelCase());
                innerSourceCodeContext.DecreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
                innerSourceCodeContext.DecreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
                innerSourceCodeContext.DecreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
            }
            else
            {
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                    "public Decimal Db{0} {{", variableDeclarationNode.VariableName);
                innerSourceCodeContext.IncreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                    "set {{ _{0}.RawDecimal = value; }}", variableDeclarationNode.VariableName.ToCamelCase());
                innerSourceCodeContext.DecreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
                stringWriter.WriteLine();

                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                    "public int {0}CurrencyDefinitionId {{", variableDeclarationNode.VariableName);
                innerSourceCodeContext.IncreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                    "set {{ _{0}.Id = value; }}", variableDeclarationNode.VariableName.ToCamelCase());
                innerSourceCodeContext.DecreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
            }

            stringWriter.WriteLine();
        }

        private static void WriteSequencePropertyMapping(
            StringWriter stringWriter, SourceCodeContext sourceCodeContext, VariableDeclarationNode variableDeclarationNode)
        {
            SourceCodeContext innerSourceCodeContext = sourceCodeContext.CreateCopy();

            if (variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional)
            {
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                    "public int? {0}SequenceValue {{", variableDeclarationNode.VariableName);
                innerSourceCodeContext.IncreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "set {");
                innerSourceCodeContext.IncreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "if ( value != null ) {");
                innerSourceCodeContext.IncreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                    "{0}.SequenceValue = value.GetValueOrDefault();", variableDeclarationNode.VariableName);
                innerSourceCodeContext.DecreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
                innerSourceCodeContext.DecreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
                innerSourceCodeContext.DecreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
            }
            else
            {
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                    "public int {0}SequenceValue {{", variableDeclarationNode.VariableName);
                innerSourceCodeContext.IncreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                    "set {{ {0}.SequenceValue = value; }}", variableDeclarationNode.VariableName);
                innerSourceCodeContext.DecreaseTab();
                stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
            }
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits a static Load that picks the row with a matching Id from QueryAll(). It relies on
        /// the QueryAll method emitted later in the same class, which is fine because C# member
        /// order does not matter.
        /// </summary>
        private static void WriteLoadMethod(
            StringWriter stringWriter, SourceCodeContext sourceCodeContext, string entityName, string camelCaseEntityName)
        {
            SourceCodeContext innerSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                "public static {0} Load( int id ) {{", entityName);
            innerSourceCodeContext.IncreaseTab();
            // For "Customer" this emits "return ( from customer in QueryAll()", then "where
            // customer.Id == id" and "select customer ).FirstOrDefault();" on the next lines. The
            // generated Load therefore returns null when no row has that id.
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                "return ( from {0} in QueryAll()", camelCaseEntityName);
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "where {0}.Id == id", camelCaseEntityName);
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "select {0} ).FirstOrDefault();", camelCaseEntityName);
            innerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits LoadHistoricVersion with an id and an execution end time. Its generated body
        /// forwards the id to Load.
        /// </summary>
        private static void WriteLoadHistoricVersionMethod(
            StringWriter stringWriter, SourceCodeContext sourceCodeContext, string entityName)
        {
            SourceCodeContext innerSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                "public static {0} LoadHistoricVersion( int id, DateTime executionEndTime ) {{", entityName);
            innerSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "return Load( id );");
            innerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Wraps a static ExecuteComplexQuery in a ComplexQuerySupport region. The method passes
        /// its ComplexQuery straight to the entity's Repository class and returns that IQueryable
        /// unchanged.
        /// </summary>
        private static void WriteComplexQuerySupport(
            StringWriter stringWriter, SourceCodeContext sourceCodeContext, string entityName)
        {
            SourceCodeContext innerSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "#region ComplexQuerySupport");
            stringWriter.WriteLine();

            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                "public static IQueryable<{0}> ExecuteComplexQuery( ComplexQuery complexQuery ) {{", entityName);
            innerSourceCodeContext.IncreaseTab();
            // For "Customer" this emits "return CustomerRepository.ExecuteComplexQuery(
            // complexQuery );", so the generated code only compiles where a class of that name is
            // visible.
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                "return {0}Repository.ExecuteComplexQuery( complexQuery );", entityName);
            innerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
            stringWriter.WriteLine();

            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "#endregion");
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits the static QueryAll that Load builds on. It returns whatever the entity's
        /// Repository class yields from its own QueryAll.
        /// </summary>
        private static void WriteQueryAllMethod(
            StringWriter stringWriter, SourceCodeContext sourceCodeContext, string entityName)
        {
            SourceCodeContext innerSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                "public static IQueryable<{0}> QueryAll() {{", entityName);
            innerSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                "return {0}Repository.QueryAll();", entityName);
            innerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits an Equality Support region holding an Equals override that takes ALDENOREntity.
        /// Unlike the other writers it ends on #endregion without a trailing blank line, so the
        /// blank line before Store comes only from what follows.
        /// </summary>
        private static void WriteEqualitySupport(StringWriter stringWriter, SourceCodeContext sourceCodeContext)
        {
            SourceCodeContext innerSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "#region Equality Support");
            stringWriter.WriteLine();

            // No format arguments are passed, so the brace is written singly rather than as {{.
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                "public override bool Equals( ALDENOREntity other ) {");
            innerSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + 
                "throw new NotImplementedException();");
            innerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
            stringWriter.WriteLine();

            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "#endregion");
        }

        /// <summary>
        /// Emits a Store override taking an ALDENOREventRegistration. Its generated body holds only
        /// a comment naming the entity, so calling Store on the generated class does nothing.
        /// </summary>
        private static void WriteStoreMethod(
            StringWriter stringWriter, SourceCodeContext sourceCodeContext, string entityName)
        {
            SourceCodeContext innerSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                "public override void Store( ALDENOREventRegistration aldeNorEventRegistration ) {");
            innerSourceCodeContext.IncreaseTab();
            // The entity name is put into the emitted comment text through {0}. This is generated
            // output, not a comment on this writer.
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) +
                "// Protects us from users setting {0} as an Output of a behavior", entityName);
            innerSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(innerSourceCodeContext.CurrentIndentationAmount) + "}");
            stringWriter.WriteLine();
        }
    }
}
