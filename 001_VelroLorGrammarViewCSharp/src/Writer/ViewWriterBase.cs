/*
 * Shared helpers for the view writers emit the fixed using block, alias usings for nested view
 * classes, filtered uses statements and an optional SecurityGroup alias. A recursive writer gives
 * each level of nested view classes its own file. Namespaces are built by appending class names to
 * SourceCodeContext.ViewNamespace and ending with NamespaceSuffix, and the alias helpers follow
 * the same scheme so aliases and generated namespaces line up. Methods that change the namespace
 * or indentation do so on a copied context.
 */
namespace VelroLor.Grammar.View.CSharp.Writer;

using System.Collections.Generic;
using System.IO;
using System.Linq;

using Common;
using Common.CodeContext;
using Common.Utility;

using VelroLor.Grammar.View.Node;

internal class ViewWriterBase
{
    /// <summary>
    /// Last segment of every generated namespace, and also of the core element namespace in the
    /// using section.
    /// </summary>
    protected const string NamespaceSuffix = "Model";

    /// <summary>
    /// The copied context gets viewName appended to ViewNamespace, and a file is written only when
    /// this body has class nodes. Every segment node is then visited with the extended namespace,
    /// so a level with no file still passes its name down to deeper levels. Recursion ends at
    /// bodies with no segment nodes.
    /// </summary>
    protected static void WriteViewClassDefinition(SourceCodeContext sourceCodeContext, ViewBlockBodyNode viewBlockBodyNode, string viewName, UsesStatementsNode usesStatementsNode)
    {
        StringWriter writer = new();
        SourceCodeContext tempSourceCodeContext = sourceCodeContext.CreateCopy();

        tempSourceCodeContext.ViewNamespace = $"{tempSourceCodeContext.ViewNamespace}.{viewName}";

        if (viewBlockBodyNode.ViewClassNodes.Any())
        {
            WriteViewUsingSection(tempSourceCodeContext, writer);

            writer.WriteLine("".PadLeft(tempSourceCodeContext.CurrentIndentationAmount) + "namespace {0}.{1} {{", tempSourceCodeContext.ViewNamespace, NamespaceSuffix);

            tempSourceCodeContext.IncreaseTab();

            WriteSecurityGroupUsesStatement(tempSourceCodeContext, writer, viewBlockBodyNode.ContainsSecureItems);

            // For each segment node, aliases the class nodes inside its body, which live one level
            // deeper under {ViewNamespace}.{VariableName}.Model.
            foreach (ViewSegmentAstNode viewClassNode in viewBlockBodyNode.ViewSegmentAstNodes)
            {
                WriteInternalUsesStatements(tempSourceCodeContext, writer, viewClassNode.VariableName, viewClassNode.ViewBlockBodyNode);
            }

            // Uses statements are filtered by the dependencies of this level's class nodes only.
            WriteUsesStatements(tempSourceCodeContext, writer, usesStatementsNode, viewBlockBodyNode.ViewClassNodes);

            foreach (ViewSegmentAstNode viewClassNode in viewBlockBodyNode.ViewClassNodes)
            {
                writer.Write(viewClassNode.GenerateSource(tempSourceCodeContext));
            }

            // Indentation is restored before the recursion below, so nested files start at the
            // same indentation as this one.
            tempSourceCodeContext.DecreaseTab();

            writer.WriteLine("".PadLeft(tempSourceCodeContext.CurrentIndentationAmount) + "}");

            string source = SyntaxReplacer.PerformKeywordReplacements(writer.ToString());
            // The file name uses the full nested namespace, while the folder is still the top-level
            // view name, so nested files share one folder without overwriting each other's file.
            FileWriter.Write($"{tempSourceCodeContext.OutputPath}\\Library\\{tempSourceCodeContext.LibraryPath}\\{tempSourceCodeContext.CurrentViewName}\\{tempSourceCodeContext.ViewNamespace}View.cs", source);
        }

        foreach (ViewSegmentAstNode viewClassNode in viewBlockBodyNode.ViewSegmentAstNodes)
        {
            WriteViewClassDefinition(tempSourceCodeContext, viewClassNode.ViewBlockBodyNode, viewClassNode.VariableName, usesStatementsNode);
        }
    }

    protected static void WriteViewUsingSection(SourceCodeContext sourceCodeContext, TextWriter textWriter)
    {
        textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using System;");
        textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using System.Linq;");
        textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using System.Collections.Generic;");
        textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using Configuration;");
        // Preprocessor lines are written without indentation; the generated code uses
        // Newtonsoft.Json when compiled for NET472, System.Text.Json.Serialization for NET5_0, and
        // neither for other targets.
        textWriter.WriteLine("#if NET472");
        textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using Newtonsoft.Json;");
        textWriter.WriteLine("#elif NET5_0");
        textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using System.Text.Json.Serialization;");
        textWriter.WriteLine("#endif");
        textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using SwaggerWcf.Attributes;");
        textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using VelroLor.Core.Common.Model;");
        textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using VelroLor.Core.Model;");
        textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using VelroLor.Core.Utility;");
        textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using VelroLor.Core.View.Element.{0};", NamespaceSuffix);
        textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using {0}.Utility;", sourceCodeContext.Project.ProjectName);
        textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using {0}.Model;", sourceCodeContext.Project.ProjectName);
        textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using {0}.UiModel;", sourceCodeContext.Project.ProjectName);

        // This collection will ensure no dependencies occur twice
        List<string> dependencyUsed = new()
        {
            sourceCodeContext.Project.ProjectName,
            "VelroLor.Core.Common"
        };

        // Emits one using per distinct provided namespace, in list order, and skips the project
        // namespace and VelroLor.Core.Common because they are seeded above. The check and the
        // record use Namespace, while the written line uses ModelSpecificNamespace.
        foreach (Common.QualifiedName qualifiedName in sourceCodeContext.Project.RenravelProvidedQualifiedNames)
        {
            if (!dependencyUsed.Contains(qualifiedName.Namespace))
            {
                textWriter.WriteLine("using {0};", qualifiedName.ModelSpecificNamespace);
                dependencyUsed.Add(qualifiedName.Namespace);
            }
        }

        textWriter.WriteLine();
    }

    /// <summary>
    /// Writes an alias for each class node of the body, then recurses into each list segment with
    /// currentClassName appended to the namespace. With ViewNamespace App.Views.Orders,
    /// currentClassName OrdersContent and class node Line, this gives using Line =
    /// App.Views.Orders.OrdersContent.Model.Line.
    /// </summary>
    protected static void WriteInternalUsesStatements(SourceCodeContext sourceCodeContext, TextWriter textWriter, string currentClassName, ViewBlockBodyNode viewBlockBodyNode)
    {
        foreach (ViewSegmentAstNode viewClassNode in viewBlockBodyNode.ViewClassNodes)
        {
            textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using {0} = {1}.{2}.{3}.{0};", viewClassNode.VariableName, sourceCodeContext.ViewNamespace, currentClassName, NamespaceSuffix);
        }

        // The copy keeps the caller's ViewNamespace unchanged for its later calls.
        SourceCodeContext tempSourceCodeContext = sourceCodeContext.CreateCopy();
        tempSourceCodeContext.ViewNamespace = $"{tempSourceCodeContext.ViewNamespace}.{currentClassName}";
        foreach (ViewElementListSegmentNode viewSegmentNode in viewBlockBodyNode.ViewElementListSegmentNodes)
        {
            WriteInternalUsesStatements(tempSourceCodeContext, textWriter, viewSegmentNode.VariableName, viewSegmentNode.ViewBlockBodyNode);
        }

    }

    /// <summary>
    /// Output follows the order of the uses statements node, not the dependency list, and an empty
    /// dependency list writes nothing.
    /// </summary>
    protected static void WriteUsesStatements(SourceCodeContext sourceCodeContext, TextWriter textWriter, UsesStatementsNode usesStatementsNode, List<string> dependencies)
    {
        foreach (UsesStatementNode usesStatementNode in usesStatementsNode.UsesStatementNodes)
        {
            if (dependencies.Contains(usesStatementNode.QualifiedNameNode.Name))
            {
                textWriter.Write(usesStatementNode.GenerateSource(sourceCodeContext));
            }
        }
    }

    protected static void WriteSecurityGroupUsesStatement(SourceCodeContext sourceCodeContext, TextWriter textWriter,
                                                          bool containsSecureItems)
    {
        if (sourceCodeContext.IsSecure && containsSecureItems && sourceCodeContext.IdentityToken.IsViewElementLevelSecurityEnabled)
        {
            // First takes the earliest provided name whose Name contains SecurityGroup
            // (case-sensitive) and throws InvalidOperationException if none does, so such a name
            // must be present whenever all three conditions hold.
            Common.QualifiedName qualifiedName =
                sourceCodeContext.Project.RenravelProvidedQualifiedNames.First(renravelProvidedQualifiedName =>
                                                                                renravelProvidedQualifiedName.Name.Contains("SecurityGroup"));

            textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "using SecurityGroup = {0};", qualifiedName.ModelSpecificQualifiedName);
        }
    }

    /// <summary>
    /// Merges the dependencies of the given class nodes and writes only the uses statements they
    /// need.
    /// </summary>
    private static void WriteUsesStatements(SourceCodeContext sourceCodeContext, TextWriter textWriter, UsesStatementsNode usesStatementsNode, List<ViewSegmentAstNode> viewClassNodes)
    {
        List<string> dependencies = BuildUsingStatementsDependancyList(viewClassNodes);

        WriteUsesStatements(sourceCodeContext, textWriter, usesStatementsNode, dependencies);
    }

    /// <summary>
    /// Uses the same first-seen, no-repeat merge as the view-level list, but over any number of
    /// class nodes; no nodes give an empty list.
    /// </summary>
    private static List<string> BuildUsingStatementsDependancyList(IEnumerable<ViewSegmentAstNode> viewClassNodes)
    {
        List<string> dependencies = new();

        foreach (ViewSegmentAstNode viewClassNode in viewClassNodes)
        {
            dependencies
                .AddRange(viewClassNode.Dependencies
                                       .Where(dependency => !dependencies.Contains(dependency)));
        }

        return dependencies;
    }
}
