/*
 * Sends a parsed view definition to the code writers after filling in the shared
 * SourceCodeContext. GenerateSource checks for a view declaration first, then for a view element
 * declaration, and updates the context with name, library path, namespace and security settings.
 * It then hands the context and the declaration to the view or element writer and to the
 * controller writer. The context is changed in place and is also returned.
 */
using VelroLor.Grammar.View.CSharp.Writer;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.View.Node;

namespace VelroLor.Grammar.View.CSharp.Node
{
  /// <summary>
  /// Latent Source code writer for the view definition
  /// </summary>
  public class ViewDefinitionNode : VelroLor.Grammar.View.Node.ViewDefinitionNode
  {
    public override string GenerateSource( SourceCodeContext sourceCodeContext )
    {
      // When neither declaration is present nothing is written, and in every case the method
      // returns an empty string.
      if( ViewDeclarationNode != null )
      {
        // The context is updated before the writers run, so they receive the view's name, path,
        // namespace and id.
        sourceCodeContext = this.UpdateViewSourceCodeContext( sourceCodeContext );
        ViewWriter.OutputViewClass( sourceCodeContext, ViewDeclarationNode );

        ControllerWriter.OutputControllerClass( sourceCodeContext, ViewDeclarationNode );
      }
      else if( ViewElementDeclarationNode != null )
      {
        sourceCodeContext = this.UpdateViewElementSourceCodeContext( sourceCodeContext );
        ViewElementWriter.OutputViewElementClass( sourceCodeContext, ViewElementDeclarationNode );
        ControllerWriter.OutputControllerClass( sourceCodeContext, ViewElementDeclarationNode );
      }

      return string.Empty;
    }

    private SourceCodeContext UpdateViewSourceCodeContext( SourceCodeContext sourceCodeContext )
    {
      // These assignments change the passed context object, and that same object is returned.
      sourceCodeContext.CurrentViewName = ViewDeclarationNode.QualifiedNameNode.Name;
      sourceCodeContext.LibraryPath = ParseLibraryPath( sourceCodeContext, ViewDeclarationNode.QualifiedNameNode );
      sourceCodeContext.ViewNamespace = ViewDeclarationNode.QualifiedNameNode.Namespace;
      sourceCodeContext.IsSecure = !ViewDeclarationNode.ViewAnnotationsNode.NoSecurity;
      // The view id is computed last, with the already updated context passed to the identifier
      // node.
      sourceCodeContext.CurrentViewId = ViewDeclarationNode.ViewIdentifierNode.GenerateSource( sourceCodeContext );

      return sourceCodeContext;
    }


    /// <summary>
    /// Fills the same fields as the view update except CurrentViewId, which keeps whatever value
    /// the context already held.
    /// </summary>
    private SourceCodeContext UpdateViewElementSourceCodeContext( SourceCodeContext sourceCodeContext )
    {
      sourceCodeContext.CurrentViewName = ViewElementDeclarationNode.QualifiedNameNode.Name;
      sourceCodeContext.LibraryPath = ParseLibraryPath( sourceCodeContext, ViewElementDeclarationNode.QualifiedNameNode );
      sourceCodeContext.ViewNamespace = ViewElementDeclarationNode.QualifiedNameNode.Namespace;
      sourceCodeContext.IsSecure = !ViewElementDeclarationNode.ViewAnnotationsNode.NoSecurity;

      //This is a container element
      if( ViewElementDeclarationNode.IsDerived && ViewElementDeclarationNode.IsElementPack )
      {
        // Both flags are set only when the element is derived and is an element pack; otherwise
        // they keep their existing values.
        sourceCodeContext.IsContainerElement = true;
        sourceCodeContext.IsElementPack = true;
      }

      return sourceCodeContext;
    }

    /// <summary>
    /// Builds a backslash-separated path. For example, library "Lib" gives "Lib\View\Model", and
    /// with an owner "Shop" it gives "Lib\View\Model\Shop".
    /// </summary>
    private string ParseLibraryPath( SourceCodeContext sourceCodeContext, View.Node.QualifiedNameNode qualifiedNameNode )
    {
      var libraryPath = string.Format( "{0}\\View\\Model", qualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation ) );

      // The test is on ViewOwnerName, while OwnerName is the value appended.
      if( qualifiedNameNode.ViewOwnerName.IsNotEmpty() )
      {
        libraryPath = string.Format( "{0}\\{1}", libraryPath, qualifiedNameNode.OwnerName );
      }

      return libraryPath;
    }
  }
}
