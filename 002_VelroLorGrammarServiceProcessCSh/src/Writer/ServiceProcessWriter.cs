/*
 * Builds the C# source text of a generated service process class by writing lines into a
 * StringWriter, each helper emitting one section indented by the current amount in a
 * SourceCodeContext. The helpers read names from a ServiceProcessDeclarationNodeBase and its
 * variable declaration nodes, and put them into fixed templates: using directives, the class
 * header, typed Inputs and Outputs properties, a constructor, and nested Inputs and Outputs
 * classes with an XML-like ToString. WriteClassProperties raises and lowers the caller's
 * indentation directly, while the constructor and nested-class helpers work on a copy of the
 * context. The using helpers need to run before the class declaration, because C# requires using
 * directives ahead of type declarations.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Writer
{
    /// <summary>
    /// Holds only protected static helpers and no state, so each call depends only on its arguments
    /// and on the context's current indentation.
    /// </summary>
    public class ServiceProcessWriter
             
    {
        #region Protected Methods

        /// <summary>
        /// Writes fixed framework imports, then three project imports whose namespace root is the
        /// project name, with a blank line after each group.
        /// </summary>
        protected static void WriteUsingSection(SourceCodeContext sourceCodeContext, StringWriter stringWriter)
        {
            // Every emitted line is prefixed with spaces by padding an empty string to
            // CurrentIndentationAmount; a value of 4 gives four leading spaces.
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using System;");
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using System.Collections.Generic;");
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using System.IO;");
            stringWriter.WriteLine();
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using VelroLor.Core.Common.Model;");
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using VelroLor.Core.CustomException;");
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using VelroLor.Core.Model;");
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using VelroLor.Core.Process;");
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using VelroLor.Core.Utility;");
            stringWriter.WriteLine();
            // This call passes a format argument, so braces in the template would need doubling;
            // with ProjectName "Shop" the line reads "using Shop.CustomException;".
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using {0}.CustomException;", sourceCodeContext.Project.ProjectName);
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using {0}.Model;", sourceCodeContext.Project.ProjectName);
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using {0}.Process;", sourceCodeContext.Project.ProjectName);
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Emits one alias directive per uses statement in the process body, in declaration order;
        /// with no uses statements it writes only the trailing blank line.
        /// </summary>
        protected static void WriteInternalUsingSection(SourceCodeContext sourceCodeContext, StringWriter stringWriter, ServiceProcessDeclarationNodeBase serviceProcessDeclarationNodeBase)
        {
            foreach (var usesStatementNode in serviceProcessDeclarationNodeBase.ServiceProcessBodyNode.UsesStatementsNode.UsesStatementNodes)
            {
                // The alias is the node's Name and the target comes from
                // GetTypeSpecificQualifiedName for that statement's type, giving a line such as
                // "using Foo = <qualified target>;".
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using {0} = {1};", usesStatementNode.QualifiedNameNode.Name, usesStatementNode.QualifiedNameNode.GetTypeSpecificQualifiedName(usesStatementNode.UsesStatementType));
            }

            stringWriter.WriteLine();
        }

        /// <summary>
        /// Writes a summary comment and opens the class body, deriving from the project-named base
        /// class; this method writes no closing brace, so the members written after it land inside
        /// the class.
        /// </summary>
        protected static void WriteClassDeclaration(SourceCodeContext sourceCodeContext, StringWriter stringWriter, ServiceProcessDeclarationNodeBase serviceProcessDeclarationNodeBase)
        {
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// Class housing the logic for {0}", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName);
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            // The doubled brace is needed because the line goes through composite formatting;
            // ProcessSpecificName "GetOrder" with ProjectName "Shop" gives "public class GetOrder
            // : ShopServiceProcess {".
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "public class {0} : {1}ServiceProcess {{", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName, sourceCodeContext.Project.ProjectName);
        }

        /// <summary>
        /// Emits Inputs and Outputs properties that use "new" to hide the base members with
        /// process-typed versions, storing the value in the base property.
        /// </summary>
        protected static void WriteClassProperties(SourceCodeContext sourceCodeContext, StringWriter stringWriter, ServiceProcessDeclarationNodeBase serviceProcessDeclarationNodeBase)
        {
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// Service process inputs");
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            // For "GetOrder" this yields "public new GetOrderInputs Inputs {"; the nested type
            // name comes from the same suffix that WriteInputsClass uses, so the two must stay in
            // step.
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "public new {0}Inputs Inputs {{", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName);
            // Unlike the other helpers this changes the caller's own context, so every IncreaseTab
            // here needs its DecreaseTab or later sections would be indented too far.
            sourceCodeContext.IncreaseTab();
            // The generated getter is a C# cast, so it throws InvalidCastException if base.Inputs
            // holds some other type; the generated constructor assigns the matching type to avoid
            // that.
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "get {{ return ( {0}Inputs )base.Inputs; }}", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName);
            // This line is written without format arguments, so its single braces are output
            // literally and must not be doubled.
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "set { base.Inputs = value; }");
            sourceCodeContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "}");
            stringWriter.WriteLine();

            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// <summary>");
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// Service process outputs");
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "/// </summary>");
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "public new {0}Outputs Outputs {{", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName);
            sourceCodeContext.IncreaseTab();
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "get {{ return ( {0}Outputs )base.Outputs; }}", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName);
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "set { base.Outputs = value; }");
            sourceCodeContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "}");
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Writes the outer class's parameterless constructor, working on a copy of the context so
        /// that tab changes inside it never reach the caller.
        /// </summary>
        protected static void WriteProcessConstructor(SourceCodeContext sourceCodeContext, StringWriter stringWriter, ServiceProcessDeclarationNodeBase serviceProcessDeclarationNodeBase)
        {
            //Write Class Constructor
            SourceCodeContext DefaultConstructorContext = sourceCodeContext.CreateCopy();
            stringWriter.WriteLine("".PadLeft(DefaultConstructorContext.CurrentIndentationAmount) + "/// <summary>");
            stringWriter.WriteLine("".PadLeft(DefaultConstructorContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(DefaultConstructorContext.CurrentIndentationAmount) + "/// Default parameter-less constructor");
            stringWriter.WriteLine("".PadLeft(DefaultConstructorContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(DefaultConstructorContext.CurrentIndentationAmount) + "/// </summary>");
            stringWriter.WriteLine("".PadLeft(DefaultConstructorContext.CurrentIndentationAmount) + "public {0}() {{", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName);
            DefaultConstructorContext.IncreaseTab();

            // The generated constructor sets Name to the process name as a string literal and
            // creates the typed Inputs and Outputs objects the typed properties cast back to.
            stringWriter.WriteLine("".PadLeft(DefaultConstructorContext.CurrentIndentationAmount) + "Name = \"{0}\";", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName);
            stringWriter.WriteLine("".PadLeft(DefaultConstructorContext.CurrentIndentationAmount) + "Inputs = new {0}Inputs();", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName);
            stringWriter.WriteLine("".PadLeft(DefaultConstructorContext.CurrentIndentationAmount) + "Outputs = new {0}Outputs();", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName);

            DefaultConstructorContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(DefaultConstructorContext.CurrentIndentationAmount) + "}");
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Writes the nested Inputs class, with one auto-property per supplied input declaration,
        /// and a constructor only when some inputs need an object created.
        /// </summary>
        protected static void WriteInputsClass(SourceCodeContext sourceCodeContext, StringWriter stringWriter, ServiceProcessDeclarationNodeBase serviceProcessDeclarationNodeBase, List<VariableDeclarationNode> serviceProcessInputs)
        {
            // A copy is taken so the extra levels used for the class body and constructor stay
            // local to this method.
            SourceCodeContext inputClassContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine("".PadLeft(inputClassContext.CurrentIndentationAmount) + "/// <summary>");
            stringWriter.WriteLine("".PadLeft(inputClassContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(inputClassContext.CurrentIndentationAmount) + "/// Service process inputs");
            stringWriter.WriteLine("".PadLeft(inputClassContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(inputClassContext.CurrentIndentationAmount) + "/// </summary>");
            stringWriter.WriteLine("".PadLeft(inputClassContext.CurrentIndentationAmount) + "public class {0}Inputs : ServiceProcessInputs {{", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName);
            inputClassContext.IncreaseTab();
            
            // The inputs come from the caller's list rather than from the declaration node, so
            // their order here is the order of the properties in the generated class.
            foreach (var variableDeclarationNode in serviceProcessInputs)
            {
                // Braces are doubled for string.Format; type "string" and name "OrderId" give
                // "public string OrderId { get; set; }" before keyword replacement.
                string variable = string.Format("public {0} {1} {{ get; set; }}", variableDeclarationNode.VariableType, variableDeclarationNode.VariableName);
                // The keyword replacement runs over the whole formatted declaration rather than
                // just the type, and its result is written as is.
                variable = SyntaxReplacer.PerformKeywordReplacements(variable);
                stringWriter.WriteLine("".PadLeft(inputClassContext.CurrentIndentationAmount) + variable);
            }

            // Picks declarations whose grammar type is exactly one of these five names; matching
            // is case-sensitive and ordinal, so "currency" would not be picked.
            var complexVariables = serviceProcessInputs.Where(variableDeclarationNode => variableDeclarationNode.VariableType == "Currency" ||
                                                                                         variableDeclarationNode.VariableType == "Currency?" ||
                                                                                         variableDeclarationNode.VariableType == "Date?" ||
                                                                                         variableDeclarationNode.VariableType == "Decimal?" ||
                                                                                         variableDeclarationNode.VariableType == "Integer?").ToList();

            // With no such types the class gets no explicit constructor, and C# then supplies the
            // default one.
            if (complexVariables.Any())
            {
                stringWriter.WriteLine();
                stringWriter.WriteLine("".PadLeft(inputClassContext.CurrentIndentationAmount) + "/// <summary>");
                stringWriter.WriteLine("".PadLeft(inputClassContext.CurrentIndentationAmount) + "///");
                stringWriter.WriteLine("".PadLeft(inputClassContext.CurrentIndentationAmount) + "/// Default parameter-less constructor");
                stringWriter.WriteLine("".PadLeft(inputClassContext.CurrentIndentationAmount) + "///");
                stringWriter.WriteLine("".PadLeft(inputClassContext.CurrentIndentationAmount) + "/// </summary>");
                stringWriter.WriteLine("".PadLeft(inputClassContext.CurrentIndentationAmount) + "public {0}Inputs() {{", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName);
                inputClassContext.IncreaseTab();

                foreach (var variableDeclarationNode in complexVariables)
                {
                    // Each picked property is given a new instance of its type after keyword
                    // replacement, so a "Currency?" field named Total becomes "Total = new
                    // <replaced type>();".
                    stringWriter.WriteLine("".PadLeft(inputClassContext.CurrentIndentationAmount) + "{0} = new {1}();", variableDeclarationNode.VariableName, SyntaxReplacer.PerformKeywordReplacements(variableDeclarationNode.VariableType));
                }

                inputClassContext.DecreaseTab();
                stringWriter.WriteLine("".PadLeft(inputClassContext.CurrentIndentationAmount) + "}");
                stringWriter.WriteLine();
            }

            // Closes the nested class, whose brace was opened one level out, so the tab is lowered
            // before the brace is written.
            inputClassContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(inputClassContext.CurrentIndentationAmount) + "}");
            stringWriter.WriteLine();
        }

        /// <summary>
        /// Writes the nested Outputs class: auto-properties, a constructor that always exists
        /// because it sets Validations, and a ToString override that lists each output.
        /// </summary>
        protected static void WriteOutputsClass(SourceCodeContext sourceCodeContext, StringWriter stringWriter, ServiceProcessDeclarationNodeBase serviceProcessDeclarationNodeBase, ServiceProcessOutputsNode serviceProcessOutputsNode)
        {
            SourceCodeContext outputClassContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "/// <summary>");
            stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "/// Service process outputs");
            stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "/// </summary>");
            stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "public class {0}Outputs : ServiceProcessOutputs {{", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName);
            outputClassContext.IncreaseTab();

            // Outputs are read from the outputs node's declarations, and the same sequence drives
            // the properties, the constructor and ToString in that order.
            foreach (var variableDeclarationNode in serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes)
            {
                string variable = string.Format("public {0} {1} {{ get; set; }}", variableDeclarationNode.VariableType, variableDeclarationNode.VariableName);
                variable = SyntaxReplacer.PerformKeywordReplacements(variable);
                stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + variable);
            }

            // The constructor is written unconditionally here, unlike the inputs class, because
            // Validations always needs a value.
            stringWriter.WriteLine();
            stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "/// <summary>");
            stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "/// Default parameter-less constructor");
            stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "/// </summary>");
            stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "public {0}Outputs() {{", serviceProcessDeclarationNodeBase.QualifiedNameNode.ProcessSpecificName);
            outputClassContext.IncreaseTab();

            // Same five-type test as for inputs; the query is not materialised, so it is evaluated
            // when the following loop enumerates it.
            var complexVariables = serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes.Where(variableDeclarationNode => variableDeclarationNode.VariableType == "Currency" ||
                                                                                         variableDeclarationNode.VariableType == "Currency?" ||
                                                                                         variableDeclarationNode.VariableType == "Date?" ||
                                                                                         variableDeclarationNode.VariableType == "Decimal?" ||
                                                                                         variableDeclarationNode.VariableType == "Integer?");

            foreach (var variableDeclarationNode in complexVariables)
            {
                stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "{0} = new {1}();", variableDeclarationNode.VariableName, SyntaxReplacer.PerformKeywordReplacements(variableDeclarationNode.VariableType));
            }

            // Gives the generated Validations collection an empty list, so a new outputs object
            // starts with zero validation results.
            stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "Validations = new List<ValidationResult>();");

            outputClassContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "}");
            stringWriter.WriteLine();

            //WriteOutputsToStringMethod
            stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "/// <summary>");
            stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "/// ToString override");
            stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "/// </summary>");
            // No format arguments are passed, so the opening brace is literal; the generated
            // method builds its text in a local StringWriter wrapped in an Outputs element.
            stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "public override string ToString() {");
            outputClassContext.IncreaseTab();
                // Indentation was raised just before, so the method body sits one level deeper
                // than its signature.
                stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "var xmlStringWriter = new StringWriter();");
                stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "xmlStringWriter.WriteLine( \"<Outputs>\" );");
                foreach (var variableDeclarationNode in serviceProcessOutputsNode.VariableDeclarationsNode.VariableDeclarationNodes)
                {
                    // A declaration with a list node is written as an element named after the
                    // variable, containing one entry per item.
                    if (variableDeclarationNode.ListDeclarationNode != null)
                    {
                        // The generated null check means a null list emits nothing at all, not
                        // even its element tags.
                        stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "if ( {0} != null ) {{", variableDeclarationNode.VariableName);
                        outputClassContext.IncreaseTab();
                        stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "xmlStringWriter.WriteLine( \"<{0}>\" );", variableDeclarationNode.VariableName);
                        stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "foreach ( var item in {0} ) {{", variableDeclarationNode.VariableName);
                        outputClassContext.IncreaseTab();
                        // This switch compares the list's element type with these names, which differ
                        // from the question-mark names used for construction above. A type that
                        // matches none of them falls through to the default.
                        switch (variableDeclarationNode.ListType)
                        {
                            case "string":
                            case "DateTime":
                            case "int":
                            case "Decimal":
                            case "Currency":
                            case "NullableCurrency":
                            case "NullableDate":
                            case "NullableDecimal":
                            case "NullableInteger":
                                // Each item is wrapped in a tag named after the element type, so a
                                // list Codes of "string" yields "<Codes>", then
                                // "<string>A</string>" per item, then "</Codes>".
                                stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "xmlStringWriter.WriteLine( \"<{0}>{{0}}</{0}>\", item);", variableDeclarationNode.ListType);
                                break;

                            default:
                                // Items of any other type are written with their own ToString and
                                // no wrapping tag; this line has no arguments, so "{0}" is output
                                // unchanged.
                                stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "xmlStringWriter.WriteLine( \"{0}\", item );");
                                break;
                        }
                        outputClassContext.DecreaseTab();
                        stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "}");
                        stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "xmlStringWriter.WriteLine( \"</{0}>\" );", variableDeclarationNode.VariableName);
                        outputClassContext.DecreaseTab();
                        stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "}");
                    }
                    else
                    {
                        // Non-list outputs are matched on the variable's own type, using the same
                        // names as the list case.
                        switch (variableDeclarationNode.VariableType)
                        {
                            case "string":
                            case "DateTime":
                            case "int":
                            case "Decimal":
                            case "Currency":
                            case "NullableCurrency":
                            case "NullableDate":
                            case "NullableDecimal":
                            case "NullableInteger":
                                // The variable name serves as both tag and value; Amount gives
                                // "<Amount>{0}</Amount>" formatted with Amount, and composite
                                // formatting renders a null value as an empty string, giving
                                // "<Amount></Amount>".
                                stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "xmlStringWriter.WriteLine( \"<{0}>{{0}}</{0}>\", {0} );", variableDeclarationNode.VariableName);
                                break;

                            default:
                                // Other types are emitted bare through "{0}", so their own
                                // ToString supplies the text with no surrounding tag.
                                stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "xmlStringWriter.WriteLine( \"{{0}}\", {0} );", variableDeclarationNode.VariableName);
                                break;
                        }
                    }
                }
                // Closes the root element after all outputs, then the generated method returns the
                // accumulated text.
                stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "xmlStringWriter.WriteLine( \"</Outputs>\" );");
            stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "return xmlStringWriter.ToString();");
            outputClassContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "}");

            // The second DecreaseTab undoes the raise for the nested class body, so the final
            // brace closes the Outputs class at the level where it opened.
            outputClassContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(outputClassContext.CurrentIndentationAmount) + "}");
            //End WriteOutputsToStringMethod
        }
        #endregion Protected Methods
    }
}
