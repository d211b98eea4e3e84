/*
 * Generates the C# source of an ASP.NET Core MVC controller for a view or view element in web
 * builds, one file per declaration, with one POST action for each process map marked as a view
 * process entry point. Two public overloads select those process maps and a class-name prefix,
 * then hand them to a private overload that builds the whole file in a StringWriter and saves it
 * through FileWriter. The text is emitted in a fixed order: usings, namespace, aliases, class
 * header, then for each process map an action with user and security retrieval, authorization
 * checks, optional file upload, process execution and catch/finally blocks. Indentation is shared
 * state in SourceCodeContext, and every IncreaseTab is paired with a DecreaseTab, so the level is
 * back at its start once the class and namespace braces are closed. Upload and download maps
 * switch the base class to FileController and pull in the extra hosting and task imports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.View.Node;

namespace VelroLor.Grammar.View.CSharp.Writer
{
  /// <summary>
  /// Holds no state of its own; everything it reads or changes, including the current indentation,
  /// view name, view id and security flags, lives in the SourceCodeContext passed to each method.
  /// </summary>
  internal class ControllerWriter
  {
    /// <summary>
    /// Entry point for a view declaration; non-web builds produce nothing, and so does a view with
    /// no entry-point process maps.
    /// </summary>
    public static void OutputControllerClass( SourceCodeContext sourceCodeContext, ViewDeclarationNode viewDeclarationNode )
    {
      if ( sourceCodeContext.Build.WebBuild )
      {
        // FindAll returns a new list in the original declaration order, and that order becomes the
        // order of the generated action methods.
        List<ProcessMapNode> controllerProcessMapNodes = viewDeclarationNode.ViewBodyNode.ProcessMapsNode.ProcessMapNodes.FindAll( delegate( ProcessMapNode processMapNode )
                                                                                                              {
                                                                                                                return processMapNode.IsViewProcessEntryPoint;
                                                                                                              } );

        // When no process map is an entry point, no controller file is written at all.
        if ( controllerProcessMapNodes.Any() )
        {
          // An owner named "View" gets no prefix; any other owner name becomes the prefix, so
          // owner "Admin" with current view "Orders" yields class AdminOrdersController in file
          // AdminOrdersController.cs.
          string controllerPrefix = viewDeclarationNode.QualifiedNameNode.OwnerName == "View" ? string.Empty : viewDeclarationNode.QualifiedNameNode.OwnerName;
          bool containsSecureItems = viewDeclarationNode.ViewBodyNode.ContainsSecureItems;

          OutputControllerClass( sourceCodeContext, viewDeclarationNode.QualifiedNameNode, controllerPrefix, controllerProcessMapNodes, containsSecureItems );
        }
      }
    }

    /// <summary>
    /// Same selection as the view overload, but for a view element, which never gets a class-name
    /// prefix.
    /// </summary>
    public static void OutputControllerClass( SourceCodeContext sourceCodeContext, ViewElementDeclarationNode viewElementDeclarationNode )
    {
      if ( sourceCodeContext.Build.WebBuild )
      {
        List<ProcessMapNode> controllerProcessMapNodes = viewElementDeclarationNode.ViewElementBodyNode.ProcessMapsNode.ProcessMapNodes.FindAll( delegate( ProcessMapNode processMapNode )
                                                                                                                                          {
                                                                                                                                            return processMapNode.IsViewProcessEntryPoint;
                                                                                                                                          } );
        if ( controllerProcessMapNodes.Any() )
        {
          bool containsSecureItems = viewElementDeclarationNode.ViewElementBodyNode.ContainsSecureItems;

          OutputControllerClass( sourceCodeContext, viewElementDeclarationNode.QualifiedNameNode, string.Empty, controllerProcessMapNodes, containsSecureItems );
        }
      }
    }

    /// <summary>
    /// Builds the complete file text; the call order below matters, because each writer leaves the
    /// indentation level where the next one expects it and the closing braces depend on the tabs
    /// opened earlier.
    /// </summary>
    private static void OutputControllerClass( SourceCodeContext sourceCodeContext, QualifiedNameNode qualifiedNameNode, string controllerPrefix, List<ProcessMapNode> controllerProcessMapNodes, bool containsSecureItems )
    {
      // The whole file is accumulated in memory and written once at the end, so nothing reaches
      // disk if generation throws part way.
      StringWriter controllerStringWriter = new StringWriter();

      // Output controller using statements
      WriteControllerUsingStatements( sourceCodeContext, controllerStringWriter, controllerProcessMapNodes );

      // Output controller namespace declaration
      WriteControllerNamespace( sourceCodeContext, controllerStringWriter );

      // Output controller internal using statement
      WriteControllerInternalUsingStatement( sourceCodeContext, controllerStringWriter, qualifiedNameNode );

      // Output controller class definition...
      WriteControllerClassDefinition( sourceCodeContext, controllerStringWriter, controllerProcessMapNodes, controllerPrefix, containsSecureItems );

      // Write closing brackets on controller class
      CloseControllerClassFile( sourceCodeContext, controllerStringWriter );

      // Write controller file
      string libraryName = qualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );
      // Backslash-separated path; for example OutputPath "out", library "Lib", prefix "Admin" and
      // view "Orders" give out\Web\Controllers\Lib\AdminOrdersController.cs.
      FileWriter.Write( $"{sourceCodeContext.OutputPath}\\Web\\Controllers\\{libraryName}\\{controllerPrefix}{sourceCodeContext.CurrentViewName}Controller.cs", controllerStringWriter.ToString() );
    }

    /// <summary>
    /// Writes the controller using statements
    /// </summary>
    private static void WriteControllerUsingStatements( SourceCodeContext sourceCodeContext, TextWriter textWriter, List<ProcessMapNode> controllerProcessMapNodes )
    {
      // These calls pass no format arguments, so the text is written literally; the calls below
      // that do pass arguments go through composite formatting, where a literal brace has to be
      // written doubled.
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System;" );
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );

      // If FileUpload Process, then need to include System.Threading.Tasks
      if ( controllerProcessMapNodes.Any( delegate ( ProcessMapNode processMap )
                                   {
                                     return (processMap.ProcessMapType == "UploadMap");
                                   } ) )
      {
        textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Threading.Tasks;" );
      }

      textWriter.WriteLine();

      // Service using statement target
      if ( controllerProcessMapNodes.Any( delegate ( ProcessMapNode processMap )
                                   {
                                     return (processMap.ProcessMapType == "UploadMap");
                                   } ) ||
           controllerProcessMapNodes.Any( delegate ( ProcessMapNode processMap )
                                   {
                                     return (processMap.ProcessMapType == "DownloadMap");
                                   } ) )
      {
        textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using Microsoft.AspNetCore.Hosting;" );
      }

      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using Microsoft.AspNetCore.Mvc;" );

      textWriter.WriteLine();
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Repository;" );
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.CustomException;" );
      // The project name fills {0}; for a project "Shop" this emits "using Shop.CustomException;".
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.CustomException;", sourceCodeContext.Project.ProjectName );
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.Model;", sourceCodeContext.Project.ProjectName );
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.UiModel;", sourceCodeContext.Project.ProjectName );
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.Utility;", sourceCodeContext.Project.ProjectName );
      textWriter.WriteLine();
    }

    /// <summary>
    /// Writes the controller namespace
    /// </summary>
    private static void WriteControllerNamespace( SourceCodeContext sourceCodeContext, TextWriter textWriter )
    {
      // The doubled brace becomes a single opening brace in the output; CloseControllerClassFile
      // writes its matching closing brace.
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "namespace {0}.View.Controllers {{", sourceCodeContext.Project.ProjectName );
      textWriter.WriteLine();
    }

    /// <summary>
    /// Writes the controller internal using statement
    /// </summary>
    private static void WriteControllerInternalUsingStatement( SourceCodeContext sourceCodeContext, TextWriter textWriter, QualifiedNameNode qualifiedNameNode )
    {
      // Raises the level by one for everything inside the namespace; the matching decrease is the
      // second one in CloseControllerClassFile.
      sourceCodeContext.IncreaseTab();
      // Aliases the short name of the view or element to its model-specific qualified name,
      // letting the generated actions write new Name( true ).
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0} = {1};", qualifiedNameNode.Name, qualifiedNameNode.ModelSpecificQualifiedName );
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using Task = System.Threading.Tasks.Task;" );
      textWriter.WriteLine();
    }

    /// <summary>
    /// Writes the controller class definition
    /// </summary>
    private static void WriteControllerClassDefinition( SourceCodeContext sourceCodeContext, TextWriter textWriter, List<ProcessMapNode> controllerProcessMapNodes, string controllerPrefix, bool containsSecureItems )
    {
      // Any upload or download map makes the whole class a FileController; otherwise it derives
      // from BaseController.
      if (controllerProcessMapNodes.Any(delegate(ProcessMapNode processMap)
                       {
                         return processMap.ProcessMapType == "UploadMap";
                       }) ||
          controllerProcessMapNodes.Any(delegate(ProcessMapNode processMap) { return processMap.ProcessMapType == "DownloadMap"; }))
      {
        textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "public class {0}{1}Controller : FileController {{", controllerPrefix, sourceCodeContext.CurrentViewName);
        // Indents the field and constructor one level inside the class; the two decreases below
        // return to the class-header level before the shared increase that follows the if/else.
        sourceCodeContext.IncreaseTab();

        textWriter.WriteLine();
        textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "private readonly IWebHostEnvironment _webHostEnvironment;");
        textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "public {0}{1}Controller( IWebHostEnvironment webHostEnvironment ) : base( webHostEnvironment ) {{", controllerPrefix, sourceCodeContext.CurrentViewName);
        sourceCodeContext.IncreaseTab();
        textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "_webHostEnvironment = webHostEnvironment;");
        sourceCodeContext.DecreaseTab();
        textWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "}");
        sourceCodeContext.DecreaseTab();
      }
      else
      {
        textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public class {0}{1}Controller : BaseController {{", controllerPrefix, sourceCodeContext.CurrentViewName );
      }

      // Member level for the action methods; CloseControllerClassFile undoes this with its first
      // decrease.
      sourceCodeContext.IncreaseTab();

      // The ViewID constant is emitted under exactly the same conditions as the
      // ProcessViewAuthorization call in WriteSecurity that reads it.
      if ( sourceCodeContext.IsSecure && sourceCodeContext.CurrentViewId.IsNotEmpty() )
      {
        textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "private const string ViewID = \"{0}\";", sourceCodeContext.CurrentViewId );
      }

      // Each pass writes one complete action method and leaves the indentation where it found it:
      // WriteDeclaration and WriteExecuteProcess open levels, and the try/catch writers and the
      // close-bracket writer take them back.
      foreach ( ProcessMapNode controllerProcessMapNode in controllerProcessMapNodes )
      {
        WriteDeclaration( sourceCodeContext, textWriter, controllerProcessMapNode );
        WriteRetrieveSecurity( sourceCodeContext, textWriter, controllerProcessMapNode );
        WriteSecurity( sourceCodeContext, textWriter, controllerProcessMapNode );
        WriteProcessFileUpload( sourceCodeContext, textWriter, controllerProcessMapNode );
        WriteExecuteProcess( sourceCodeContext, textWriter, containsSecureItems, controllerProcessMapNode );
        WriteCatchBlocks( sourceCodeContext, textWriter, controllerPrefix, controllerProcessMapNode );
        WriteControllerMethodCloseBracket( sourceCodeContext, textWriter );
      }
    }

    /// <summary>
    /// Writes the XML summary, the HttpPost attribute and the method signature, and raises the
    /// indentation for the method body.
    /// </summary>
    private static void WriteDeclaration( SourceCodeContext sourceCodeContext, TextWriter textWriter, ProcessMapNode controllerProcessMapNode )
    {
      textWriter.WriteLine();
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// " );
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// {0} Action Method", controllerProcessMapNode.QualifiedNameNode.Name );
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// " );
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[HttpPost]" );

      // Upload actions take no body parameter and read their parameters through GetUiParameters,
      // leaving the request body for the uploaded file; every other action binds the JSON body to
      // a List<UiParameter>.
      if ( controllerProcessMapNode.ProcessMapType == "UploadMap" )
      {
        textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public async Task<JsonResult> {0}() {{", controllerProcessMapNode.QualifiedNameNode.Name );
        sourceCodeContext.IncreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "// Retrieve UI parameters" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "var uiParameters = GetUiParameters();" );
        textWriter.WriteLine();
      }
      else
      {
        textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public JsonResult {0}( [FromBody] List<UiParameter> uiParameters ) {{", controllerProcessMapNode.QualifiedNameNode.Name );

        sourceCodeContext.IncreaseTab();
      }
    }

    private static void WriteRetrieveSecurity( SourceCodeContext sourceCodeContext, TextWriter textWriter, ProcessMapNode controllerProcessMapNode )
    {
      textWriter.WriteLine();

      if ( sourceCodeContext.IsSecure )
      {
        textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "// Retrieve security" );
      }
      else
      {
        textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "// Retrieve user" );
      }

      // Convert.ToString on a bool gives "True" or "False", so lowering it yields a valid C#
      // literal, true or false, in the generated call.
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "var currentUser = RetrieveCurrentUser( ref uiParameters, {0} );", Convert.ToString( controllerProcessMapNode.IsViewLoadProcess ).ToLower() );

      if ( sourceCodeContext.IsSecure )
      {
        // securityGroups is declared whenever a later step may read it: the view check needs a
        // view id, and the behavior check and ApplySecurity both need element-level security, so
        // this condition covers every use.
        if ( sourceCodeContext.CurrentViewId.IsNotEmpty() || sourceCodeContext.IdentityToken.IsViewElementLevelSecurityEnabled )
        {
          textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "var securityGroups = GetSecurityGroups( currentUser );" );
        }
      }
    }

    private static void WriteSecurity( SourceCodeContext sourceCodeContext, TextWriter textWriter, ProcessMapNode controllerProcessMapNode )
    {
      textWriter.WriteLine();

      if ( sourceCodeContext.IsSecure )
      {
        if ( sourceCodeContext.CurrentViewId.IsNotEmpty() )
        {
          textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "// Check view authorization" );
          textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "ProcessViewAuthorization( securityGroups, ViewID );" );
          textWriter.WriteLine();
        }

        // Load processes skip the behavior check; only non-load entry points are checked against
        // their own view identifier.
        if ( !controllerProcessMapNode.IsViewLoadProcess && sourceCodeContext.IdentityToken.IsViewElementLevelSecurityEnabled )
        {
          textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "// Check behavior authorization" );
          textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "ProcessViewBehaviorAuthorization( securityGroups, \"{0}\" );", controllerProcessMapNode.ViewIdentifierNode.GenerateSource( sourceCodeContext ) );
          textWriter.WriteLine();
        }
      }
    }

    /// <summary>
    /// The uploaded file's parameter is added to uiParameters before the process runs, and the
    /// uiParameter local is also used after StartProcessing to save the files.
    /// </summary>
    private static void WriteProcessFileUpload( SourceCodeContext sourceCodeContext, TextWriter textWriter, ProcessMapNode controllerProcessMapNode )
    {
      if ( controllerProcessMapNode.ProcessMapType == "UploadMap" )
      {
        textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "// Process file upload" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "var uiParameter = ProcessFileUpload();" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "uiParameters.Add( uiParameter );" );
        textWriter.WriteLine();
      }
    }

    private static void WriteExecuteProcess( SourceCodeContext sourceCodeContext, TextWriter textWriter, bool containsSecureItems, ProcessMapNode controllerProcessMapNode )
    {
      string currentUserVariableName;

      // Uses the variable the process map assigns the current user to, falling back to
      // "CurrentUser" when there is no such assignment.
      if ( controllerProcessMapNode.ProcessMapVariableAssignmentsNode != null && controllerProcessMapNode.ProcessMapVariableAssignmentsNode.CurrentUserVariableAssignmentAst != null )
      {
        currentUserVariableName = controllerProcessMapNode.ProcessMapVariableAssignmentsNode.CurrentUserVariableAssignmentAst.QualifiedNameNode.Name;
      }
      else
      {
        currentUserVariableName = "CurrentUser";
      }

      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "// Execute process" );
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "uiParameters = ProcessRequestParameters( uiParameters );" );
      // The process variable is declared before the try so the catch blocks written next can still
      // return its UiOutputs; a local declared inside try would not be in scope there.
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "var {0} = new {1}( true ).{0};", controllerProcessMapNode.QualifiedNameNode.ProcessSpecificName, sourceCodeContext.CurrentViewName );
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "try {" );
      sourceCodeContext.IncreaseTab();
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}.Inputs.{1} = currentUser;", controllerProcessMapNode.QualifiedNameNode.ProcessSpecificName, currentUserVariableName );
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}.Inputs.UiParameters = uiParameters;", controllerProcessMapNode.QualifiedNameNode.ProcessSpecificName );
      // Inputs must be set before StartProcessing; for upload maps the files are saved only after
      // processing finishes without throwing.
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}.StartProcessing();", controllerProcessMapNode.QualifiedNameNode.ProcessSpecificName );

      if ( controllerProcessMapNode.ProcessMapType == "UploadMap" )
      {
        textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "await SaveUploadedFiles( uiParameter ).ConfigureAwait( false );" );
      }

      if ( controllerProcessMapNode.ProcessMapType == "DownloadMap" )
      {
        // Download maps require the variable-assignments node and all three file assignments to be
        // present, since each is dereferenced without a null check.
        string fileNamesOutputVariableName = controllerProcessMapNode.ProcessMapVariableAssignmentsNode.FileNamesVariableAssignmentAst.VariableName;
        string fileDirectoryOutputVariableName = controllerProcessMapNode.ProcessMapVariableAssignmentsNode.FileDirectoryVariableAssignmentAst.VariableName;
        string fileFiltersOutputVariableName = controllerProcessMapNode.ProcessMapVariableAssignmentsNode.FileFiltersVariableAssignmentAst.VariableName;

        // Replaces the file-names output with the result of LoadFileDownloadDirectory, computed
        // from the directory and filter outputs of the same process.
        textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}.Outputs.View.{1} = LoadFileDownloadDirectory( {0}.Outputs.View.{2}, {0}.Outputs.View.{3} );", controllerProcessMapNode.QualifiedNameNode.ProcessSpecificName, fileNamesOutputVariableName, fileDirectoryOutputVariableName, fileFiltersOutputVariableName );
      }

      // Output security is applied only when the body contains secure items and element-level
      // security is on, both of which also guarantee that securityGroups was declared.
      if ( sourceCodeContext.IsSecure && sourceCodeContext.IdentityToken.IsViewElementLevelSecurityEnabled && containsSecureItems )
      {
        textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}.Outputs.ApplySecurity( securityGroups );", controllerProcessMapNode.QualifiedNameNode.ProcessSpecificName );
      }

      // Secure builds return the outputs as they are; non-secure builds pass them through
      // UpdateIdentityTokenTimeout with -1, and the validation catch block repeats the same
      // choice.
      if ( sourceCodeContext.IsSecure )
      {
        textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return Json( {0}.UiOutputs );", controllerProcessMapNode.QualifiedNameNode.ProcessSpecificName );
      }
      else
      {
        textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return Json( UpdateIdentityTokenTimeout( {0}.UiOutputs, -1 ) );", controllerProcessMapNode.QualifiedNameNode.ProcessSpecificName );
      }

      sourceCodeContext.DecreaseTab();
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
    }

    /// <summary>
    /// Writes the catch and finally blocks that close the try opened in WriteExecuteProcess, at the
    /// same indentation as that try.
    /// </summary>
    private static void WriteCatchBlocks( SourceCodeContext sourceCodeContext, TextWriter textWriter, string controllerPrefix, ProcessMapNode controllerProcessMapNode )
    {
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "catch ( ValidationResultException validationResultException ) {" );
      sourceCodeContext.IncreaseTab();

      // Validation failures are reported as view-load or view-behavior according to the process
      // map, matching how WriteSecurity distinguishes load processes.
      string authorizationExceptionType = controllerProcessMapNode.IsViewLoadProcess ? "AuthorizationExceptionType.ViewLoad" : "AuthorizationExceptionType.ViewBehavior";
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "HandleValidationResultException( validationResultException, {0} );", authorizationExceptionType );

      if ( sourceCodeContext.IsSecure )
      {
        textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return Json( {0}.UiOutputs );", controllerProcessMapNode.QualifiedNameNode.ProcessSpecificName );
      }
      else
      {
        textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "return Json( UpdateIdentityTokenTimeout( {0}.UiOutputs, -1 ) );", controllerProcessMapNode.QualifiedNameNode.ProcessSpecificName );
      }

      sourceCodeContext.DecreaseTab();
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

      // ALDENORException is rethrown unchanged so it is not wrapped again by the general handler
      // below. These catches must keep this order, because the catch for Exception would also
      // match ALDENORException.
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "catch ( ALDENORException ) {" );
      sourceCodeContext.IncreaseTab();
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "throw;" );
      sourceCodeContext.DecreaseTab();
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

      // Any other exception is wrapped with the controller and action name, for example "Error
      // executing AdminOrdersController.Save".
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
      sourceCodeContext.IncreaseTab();
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "throw new ALDENORException( \"Error executing {0}{1}Controller.{2}\", exception );", controllerPrefix, sourceCodeContext.CurrentViewName, controllerProcessMapNode.QualifiedNameNode.Name );
      sourceCodeContext.DecreaseTab();
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

      // The finally block runs after every request, successful or not, so the four cleanup calls
      // happen once per action invocation.
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "finally {" );
      sourceCodeContext.IncreaseTab();

      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "RepositoryStatus.SetToQueriesNotAllowed();" );
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "HistoryCloneManager.FlushCloneInstances();" );
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "ALDENORFileRepository.FlushFilesToRollback();" );
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "DeletedChildrenManager.FlushDeletedChildren();" );

      sourceCodeContext.DecreaseTab();
      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
    }

    /// <summary>
    /// Takes back the level WriteDeclaration opened and writes the method's closing brace at member
    /// level.
    /// </summary>
    private static void WriteControllerMethodCloseBracket( SourceCodeContext sourceCodeContext, TextWriter textWriter )
    {
      textWriter.WriteLine();

      sourceCodeContext.DecreaseTab();

      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
    }

    /// <summary>
    /// The first decrease returns to class-header level to close the class, the second returns to
    /// the starting level to close the namespace; both depend on the increases in
    /// WriteControllerInternalUsingStatement and WriteControllerClassDefinition.
    /// </summary>
    private static void CloseControllerClassFile( SourceCodeContext sourceCodeContext, TextWriter textWriter )
    {
      sourceCodeContext.DecreaseTab();

      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

      sourceCodeContext.DecreaseTab();

      textWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );
    }
  }
}
