/*
 * Turns one parsed view declaration into generated C# source files: a definition file for the
 * view, a page file holding its header, region, content and footer block classes, and, through the
 * base class, further files for classes nested inside each block. Each step works on a copy of the
 * SourceCodeContext, so namespace and indentation changes made while writing do not reach the
 * caller or the next step. Text is built in a StringWriter, passed through
 * SyntaxReplacer.PerformKeywordReplacements and then saved with FileWriter.Write under a folder
 * named after the current view.
 */
namespace VelroLor.Grammar.View.CSharp.Writer;

using System.Collections.Generic;
using System.IO;
using System.Linq;

using Common;
using Common.CodeContext;
using Common.Utility;

using VelroLor.Grammar.View.Node;

internal class ViewWriter : ViewWriterBase
{
    /// <summary>
    /// Both steps start from the same unchanged caller context, because each works on its own copy,
    /// so the order only decides which file is written first.
    /// </summary>
    public static void OutputViewClass(SourceCodeContext sourceCodeContext, ViewDeclarationNode viewDeclarationNode)
    {
        WriteViewDefinition(sourceCodeContext, viewDeclarationNode);
        WritePageClasses(sourceCodeContext, viewDeclarationNode);
    }

    private static void WriteViewDefinition(SourceCodeContext sourceCodeContext, ViewDeclarationNode viewDeclarationNode)
    {
        StringWriter writer = new();
        SourceCodeContext tempSourceCodeContext = sourceCodeContext.CreateCopy();

        WriteViewUsingSection(tempSourceCodeContext, writer);

        // The namespace line is written before ViewNamespace is extended, so the definition sits
        // one level above the block classes; with ViewNamespace App.Views and view Orders this
        // opens namespace App.Views.Model.
        writer.WriteLine("".PadLeft(tempSourceCodeContext.CurrentIndentationAmount) + "namespace {0}.{1} {{", tempSourceCodeContext.ViewNamespace, NamespaceSuffix);

        // From here on ViewNamespace ends in the view name, so the aliases below point into the
        // page file's namespace, e.g. using OrdersHeader = App.Views.Orders.Model.OrdersHeader for
        // a header class named OrdersHeader.
        tempSourceCodeContext.ViewNamespace = $"{tempSourceCodeContext.ViewNamespace}.{tempSourceCodeContext.CurrentViewName}";

        tempSourceCodeContext.IncreaseTab();

        WriteSecurityGroupUsesStatement(tempSourceCodeContext, writer, viewDeclarationNode.ViewBodyNode.ContainsSecureItems);

        writer.WriteLine("".PadLeft(tempSourceCodeContext.CurrentIndentationAmount) + "using {0} = {1}.{2}.{0};", viewDeclarationNode.ViewBodyNode.HeaderBlockNode.ClassName, tempSourceCodeContext.ViewNamespace, NamespaceSuffix);
        writer.WriteLine("".PadLeft(tempSourceCodeContext.CurrentIndentationAmount) + "using {0} = {1}.{2}.{0};", viewDeclarationNode.ViewBodyNode.RegionBlockNode.ClassName, tempSourceCodeContext.ViewNamespace, NamespaceSuffix);
        writer.WriteLine("".PadLeft(tempSourceCodeContext.CurrentIndentationAmount) + "using {0} = {1}.{2}.{0};", viewDeclarationNode.ViewBodyNode.ContentBlockNode.ClassName, tempSourceCodeContext.ViewNamespace, NamespaceSuffix);
        writer.WriteLine("".PadLeft(tempSourceCodeContext.CurrentIndentationAmount) + "using {0} = {1}.{2}.{0};", viewDeclarationNode.ViewBodyNode.FooterBlockNode.ClassName, tempSourceCodeContext.ViewNamespace, NamespaceSuffix);

        // The view node's source is written inside the namespace at the increased indentation,
        // after the aliases, so it can name the four block classes without qualification.
        writer.Write(viewDeclarationNode.GenerateSource(tempSourceCodeContext));

        tempSourceCodeContext.DecreaseTab();

        writer.WriteLine("".PadLeft(tempSourceCodeContext.CurrentIndentationAmount) + "}");

        string source = SyntaxReplacer.PerformKeywordReplacements(writer.ToString());
        FileWriter.Write($"{tempSourceCodeContext.OutputPath}\\Library\\{tempSourceCodeContext.LibraryPath}\\{tempSourceCodeContext.CurrentViewName}\\{tempSourceCodeContext.CurrentViewName}.cs", source);
    }

    private static void WritePageClasses(SourceCodeContext sourceCodeContext, ViewDeclarationNode viewDeclarationNode)
    {
        StringWriter writer = new();
        SourceCodeContext tempSourceCodeContext = sourceCodeContext.CreateCopy();

        WriteViewUsingSection(tempSourceCodeContext, writer);

        // Unlike the definition file, the namespace is extended before the namespace line is
        // written, so in the example the block classes land in App.Views.Orders.Model, which
        // matches the aliases in the definition file.
        tempSourceCodeContext.ViewNamespace = $"{tempSourceCodeContext.ViewNamespace}.{tempSourceCodeContext.CurrentViewName}";

        writer.WriteLine("".PadLeft(tempSourceCodeContext.CurrentIndentationAmount) + "namespace {0}.{1} {{", tempSourceCodeContext.ViewNamespace, NamespaceSuffix);

        tempSourceCodeContext.IncreaseTab();

        WriteSecurityGroupUsesStatement(tempSourceCodeContext, writer, viewDeclarationNode.ViewBodyNode.ContainsSecureItems);

        // Aliases the nested classes of each block, which live under this view namespace plus the
        // block class name, followed by the Model suffix.
        WriteInternalUsesStatements(tempSourceCodeContext, writer, viewDeclarationNode.ViewBodyNode.HeaderBlockNode.ClassName, viewDeclarationNode.ViewBodyNode.HeaderBlockNode.ViewBlockBodyNode);
        WriteInternalUsesStatements(tempSourceCodeContext, writer, viewDeclarationNode.ViewBodyNode.RegionBlockNode.ClassName, viewDeclarationNode.ViewBodyNode.RegionBlockNode.ViewBlockBodyNode);
        WriteInternalUsesStatements(tempSourceCodeContext, writer, viewDeclarationNode.ViewBodyNode.ContentBlockNode.ClassName, viewDeclarationNode.ViewBodyNode.ContentBlockNode.ViewBlockBodyNode);
        WriteInternalUsesStatements(tempSourceCodeContext, writer, viewDeclarationNode.ViewBodyNode.FooterBlockNode.ClassName, viewDeclarationNode.ViewBodyNode.FooterBlockNode.ViewBlockBodyNode);

        WriteUsesStatements(tempSourceCodeContext, writer, viewDeclarationNode.ViewBodyNode);

        writer.Write(viewDeclarationNode.ViewBodyNode.HeaderBlockNode.GenerateSource(tempSourceCodeContext));
        writer.Write(viewDeclarationNode.ViewBodyNode.RegionBlockNode.GenerateSource(tempSourceCodeContext));
        writer.Write(viewDeclarationNode.ViewBodyNode.ContentBlockNode.GenerateSource(tempSourceCodeContext));
        writer.Write(viewDeclarationNode.ViewBodyNode.FooterBlockNode.GenerateSource(tempSourceCodeContext));

        tempSourceCodeContext.DecreaseTab();
        
        writer.WriteLine("".PadLeft(tempSourceCodeContext.CurrentIndentationAmount) + "}");

        string source = SyntaxReplacer.PerformKeywordReplacements(writer.ToString());
        FileWriter.Write($"{tempSourceCodeContext.OutputPath}\\Library\\{tempSourceCodeContext.LibraryPath}\\{tempSourceCodeContext.CurrentViewName}\\{tempSourceCodeContext.CurrentViewName}View.cs", source);

        // The nested-class files are written after this file and use this context, whose
        // ViewNamespace already ends in the view name and whose indentation is back at the
        // starting level. Each block's nested classes therefore go under
        // App.Views.Orders.{BlockClass}.Model.
        UsesStatementsNode usesStatementsNode = viewDeclarationNode.ViewBodyNode.UsesStatementsNode;
        WriteViewClassDefinition(tempSourceCodeContext, viewDeclarationNode.ViewBodyNode.HeaderBlockNode.ViewBlockBodyNode, viewDeclarationNode.ViewBodyNode.HeaderBlockNode.ClassName, usesStatementsNode);
        WriteViewClassDefinition(tempSourceCodeContext, viewDeclarationNode.ViewBodyNode.RegionBlockNode.ViewBlockBodyNode, viewDeclarationNode.ViewBodyNode.RegionBlockNode.ClassName, usesStatementsNode);
        WriteViewClassDefinition(tempSourceCodeContext, viewDeclarationNode.ViewBodyNode.ContentBlockNode.ViewBlockBodyNode, viewDeclarationNode.ViewBodyNode.ContentBlockNode.ClassName, usesStatementsNode);
        WriteViewClassDefinition(tempSourceCodeContext, viewDeclarationNode.ViewBodyNode.FooterBlockNode.ViewBlockBodyNode, viewDeclarationNode.ViewBodyNode.FooterBlockNode.ClassName, usesStatementsNode);
    }

    /// <summary>
    /// Narrows the view's uses statements to those that at least one of the four blocks depends on,
    /// then writes them through the base class overload.
    /// </summary>
    private static void WriteUsesStatements(SourceCodeContext sourceCodeContext, TextWriter textWriter, ViewBodyNode viewBodyNode)
    {
        List<string> dependencies = BuildUsingStatementsDependancyList(viewBodyNode);

        WriteUsesStatements(sourceCodeContext, textWriter, viewBodyNode.UsesStatementsNode, dependencies);
    }

    /// <summary>
    /// Merges the four blocks' dependency names in header, region, content, footer order and skips
    /// names already in the list, so each name is kept once at its first position; header [A, B]
    /// and content [B, C] give [A, B, C].
    /// </summary>
    private static List<string> BuildUsingStatementsDependancyList(ViewBodyNode viewBodyNode)
    {
        List<string> dependencies = new();

        dependencies
            .AddRange(viewBodyNode.HeaderBlockNode.Dependencies
                                  .Where(dependency => !dependencies.Contains(dependency)));

        dependencies
            .AddRange(viewBodyNode.RegionBlockNode.Dependencies
                                  .Where(dependency => !dependencies.Contains(dependency)));

        dependencies
            .AddRange(viewBodyNode.ContentBlockNode.Dependencies
                                  .Where(dependency => !dependencies.Contains(dependency)));

        dependencies
            .AddRange(viewBodyNode.FooterBlockNode.Dependencies
                                  .Where(dependency => !dependencies.Contains(dependency)));

        return dependencies;
    }
}
