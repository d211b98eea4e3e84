/*
 * Generates the source text of an ASP.NET Core base controller class for the project and writes it
 * to Web\Controllers\BaseController.cs under the output path. OutputClass asks GenerateSource for
 * the whole text, then hands it to FileWriter. GenerateSource writes each generated line into one
 * StringWriter, padding it by the current indentation amount, and raises or lowers that amount
 * around every block it opens or closes. The identity-token settings decide which using aliases,
 * which current-user strategy and which security methods appear in the result.
 */
namespace VelroLor.Grammar.View.CSharp.Writer.BaseClass
{
    using System;
    using System.IO;
    using System.Linq;

    using VelroLor.Grammar.Common.Extensions;
    using VelroLor.Grammar.Common.Utility;

    /// <summary>
    /// Holds no state; both methods are static and every value comes from the SourceCodeContext
    /// passed in.
    /// </summary>
    public class BaseControllerWriter
    {
        /// <summary>
        /// Builds the target path by appending a fixed relative path to OutputPath with backslash
        /// separators, so an OutputPath of "C:\out" gives
        /// "C:\out\Web\Controllers\BaseController.cs". The whole source is produced before
        /// FileWriter.Write is called.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext )
        {
            var controllerPath = $"{sourceCodeContext.OutputPath}\\Web\\Controllers\\BaseController.cs";
            var controllerClass = GenerateSource( sourceCodeContext );

            FileWriter.Write( controllerPath, controllerClass );
        }

        /// <summary>
        /// Returns the complete generated class as one string. The output is written strictly top
        /// to bottom, so the order of the blocks below is the order of the generated file. Each
        /// IncreaseTab must be matched by a DecreaseTab before the closing brace of its block, or
        /// every later line is indented wrongly.
        /// </summary>
        private static string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            var output = new StringWriter();

            // All IncreaseTab and DecreaseTab calls below go through the object CreateCopy
            // returns, and every padded line reads its CurrentIndentationAmount from that object.
            var sourceCodeContextClone = sourceCodeContext.CreateCopy();

            // header
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "using System;" );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "using System.Linq;" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "using Microsoft.AspNetCore.Mvc;" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "using VelroLor.Core.CustomException;" );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
            output.WriteLine();
            // WriteLine with arguments goes through String.Format, so "{0}" is replaced by the
            // project name; for a project named "Demo" this line becomes "using
            // Demo.CustomException;".
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "using {0}.CustomException;", sourceCodeContextClone.Project.ProjectName );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "using {0}.Process;", sourceCodeContextClone.Project.ProjectName );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "using {0}.UiModel;", sourceCodeContextClone.Project.ProjectName );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "using {0}.Utility;", sourceCodeContextClone.Project.ProjectName );
            output.WriteLine();
            // Because this call formats its arguments, the literal brace must be doubled; "{{"
            // comes out as a single "{", giving "namespace Demo.View.Controllers {" for a project
            // named "Demo".
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "namespace {0}.View.Controllers {{", sourceCodeContextClone.Project.ProjectName );
            // The aliases that follow are written after this IncreaseTab, so they sit indented
            // inside the namespace block rather than with the file-level usings.
            sourceCodeContextClone.IncreaseTab();

            // The project's User alias points at the data-transfer name or the model name
            // depending on ModelType; when ModelType matches neither literal, no User alias line
            // is written at all.
            if ( sourceCodeContextClone.IdentityToken.ModelType == "DataTransfer" )
            {
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "using {0}User = {1};", sourceCodeContextClone.Project.ProjectName, sourceCodeContextClone.IdentityToken.QualifiedName.DataTransferSpecificQualifiedName );
            }

            if ( sourceCodeContextClone.IdentityToken.ModelType == "Entity" )
            {
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "using {0}User = {1};", sourceCodeContextClone.Project.ProjectName, sourceCodeContextClone.IdentityToken.QualifiedName.ModelSpecificQualifiedName );
            }

            // The SecurityGroup alias is written under the same flag that later adds the three
            // security methods, which are the members that use it.
            if ( sourceCodeContextClone.IdentityToken.IsViewSecurityEnabled )
            {
                // First throws InvalidOperationException when the project's
                // RenravelProvidedQualifiedNames has no entry named "SecurityGroup", so generation
                // stops here in that case.
                var securityGroupQualifiedName = sourceCodeContextClone.Project.RenravelProvidedQualifiedNames.First( qualifiedName => qualifiedName.Name == "SecurityGroup" ).ModelSpecificQualifiedName;
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "using {0}SecurityGroup = {1};", sourceCodeContextClone.Project.ProjectName, securityGroupQualifiedName );
            }

            output.WriteLine();

            // This call passes no format arguments, so the brace is written once; doubling it here
            // would put "{{" into the generated file.
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public class BaseController : Controller {" );
            sourceCodeContextClone.IncreaseTab();

            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// <summary>" );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// Log off current user" );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// </summary>" );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "[HttpPost]" );
            // The generated LogOff action takes no input and always answers with the same empty
            // JSON result.
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public JsonResult LogOff() {" );
            sourceCodeContextClone.IncreaseTab();

            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "Response.StatusCode = 401;" );
            // The escaping nests two levels: this generator literal emits Response.Headers.Add(
            // "WWW-Authenticate", "basic realm=\"My Realm\"" ), and at run time the header value
            // is basic realm="My Realm".
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "Response.Headers.Add( \"WWW-Authenticate\", \"basic realm=\\\"My Realm\\\"\" );" );
            output.WriteLine(  );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return Json( string.Empty );" );

            sourceCodeContextClone.DecreaseTab();
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            // current user method
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// <summary>" );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// Returns the current user" );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// </summary>" );
            // The generated RetrieveCurrentUser returns null unless one of the two strategies
            // chosen below finds a user. The list is passed by ref, and both strategies remove any
            // "IdentityToken" entry from it before returning.
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "protected {0}User RetrieveCurrentUser( ref List<UiParameter> uiParameters, bool isOnload ) {{", sourceCodeContextClone.Project.ProjectName );
            sourceCodeContextClone.IncreaseTab();

            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "{0}User currentUser = null;", sourceCodeContextClone.Project.ProjectName );
            output.WriteLine();

            // The strategy is fixed at generation time: with single sign-on the user is loaded
            // from the request's identity name, otherwise it is decoded from an "IdentityToken" UI
            // parameter.
            if ( sourceCodeContextClone.IdentityToken.IsSingleSignOnEnabled )
            {
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "var identityName = HttpContext.User.Identity.Name;" );

                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( !string.IsNullOrEmpty( identityName ) ) {" );
                sourceCodeContextClone.IncreaseTab();

                // With no load behavior configured, only a placeholder comment is written inside
                // the identity-name check, and no process variable is declared.
                if ( sourceCodeContextClone.IdentityToken.LoadByIdentityBehavior.IsEmpty() )
                {
                    output.WriteLine();
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "// Load By Identity Behavior was not specified." );
                }
                else
                {
                    // The process is reached through a property of a new user object, named by
                    // running the configured behavior through GetProcessSpecificName.
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "var process = new {0}User().{1};", sourceCodeContextClone.Project.ProjectName, sourceCodeContextClone.IdentityToken.LoadByIdentityBehavior.GetProcessSpecificName() );

                    if ( sourceCodeContextClone.IdentityToken.LoadByIdentityBehaviorInput.IsEmpty() )
                    {
                        output.WriteLine();
                        output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "// LoadBy Identity Behavior Input was not specified." );
                    }
                    else
                    {
                        // The configured input name becomes a property of process.Inputs, and the
                        // request's identity name is assigned to it before processing starts.
                        output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "process.Inputs.{0} = identityName;", sourceCodeContextClone.IdentityToken.LoadByIdentityBehaviorInput );
                    }

                    // Only StartProcessing is inside the generated try, so a failure while
                    // creating the process or setting its input is not caught here.
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "try {" );
                    sourceCodeContextClone.IncreaseTab();

                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "process.StartProcessing();" );

                    sourceCodeContextClone.DecreaseTab();
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "catch ( ValidationResultException validationResultException ) {" );
                    sourceCodeContextClone.IncreaseTab();

                    // A ValidationResultException that reports no error is caught and dropped, and
                    // the generated code goes on to read the output. One that does report an error
                    // is logged and turned into an AuthorizationException whose type follows
                    // isOnload: ViewLoad when true, ViewBehavior when false.
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( validationResultException.ContainsError() ) {" );
                    sourceCodeContextClone.IncreaseTab();

                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "{0}Logger.LogValidationResults( process.Outputs.Validations );", sourceCodeContextClone.Project.ProjectName );
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "throw new AuthorizationException( isOnload ? AuthorizationExceptionType.ViewLoad : AuthorizationExceptionType.ViewBehavior, \"Processing FindByIdProcess resulted in an error\" );" );

                    sourceCodeContextClone.DecreaseTab();
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );

                    // Two DecreaseTab calls close two levels: the one above ends the ContainsError
                    // block and this one ends the catch body, so the brace after it lines up with
                    // the try.
                    sourceCodeContextClone.DecreaseTab();

                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
                }

                // The output assignment is written after the catch but still inside the
                // identity-name check, so currentUser is set only when a name was present.
                if ( sourceCodeContextClone.IdentityToken.LoadByIdentityBehaviorOutput.IsEmpty() )
                {
                    output.WriteLine();
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "// LoadBy Identity Behavior Output was not specified." );
                }
                else
                {
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "currentUser = process.Outputs.{0};", sourceCodeContextClone.IdentityToken.LoadByIdentityBehaviorOutput );
                }

                // Closes the identity-name check, so the parameter cleanup that follows runs
                // whether or not a name was found.
                sourceCodeContextClone.DecreaseTab();

                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
                output.WriteLine();

                // In the single sign-on strategy the "IdentityToken" entries are removed without
                // being read, so a token sent by the client has no effect on who the user is.
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( uiParameters != null ) {" );
                sourceCodeContextClone.IncreaseTab();
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "uiParameters.RemoveAll( uiParameter => uiParameter.Name == \"IdentityToken\" );" );
                sourceCodeContextClone.DecreaseTab();
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );

            }
            else
            {
                // The Exists check comes before GetString, so the token is read only when the list
                // is non-null and actually contains an "IdentityToken" entry; otherwise
                // currentUser stays null.
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( uiParameters != null && uiParameters.Exists( uiParameter => uiParameter.Name == \"IdentityToken\" ) ) {" );
                sourceCodeContextClone.IncreaseTab();

                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "var identityToken = UiParameter.GetString( uiParameters, \"IdentityToken\" );" );

                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "currentUser = Encryption.DecodeIdentity( identityToken );" );
                // The token is removed after it is decoded, so code that later receives the same
                // list no longer sees the raw token.
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "uiParameters.RemoveAll( uiParameter => uiParameter.Name == \"IdentityToken\" );" );

                sourceCodeContextClone.DecreaseTab();
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
            }

            output.WriteLine();
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return currentUser;" );

            sourceCodeContextClone.DecreaseTab();
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// <summary>" );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// Populates UI parameters" );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// </summary>" );
            // The generated ProcessRequestParameters replaces a null list with a new one and
            // appends a "UserHostAddress" entry. The ?. makes the value null when the connection
            // has no remote address, and each call adds another entry, so calling it twice on one
            // list leaves two.
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "protected List<UiParameter> ProcessRequestParameters( List<UiParameter> uiParameters ) {" );
            sourceCodeContextClone.IncreaseTab();

            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( uiParameters == null ) {" );
            sourceCodeContextClone.IncreaseTab();
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "uiParameters = new List<UiParameter>();" );
            sourceCodeContextClone.DecreaseTab();
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );

            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "uiParameters.Add( new UiParameter( \"UserHostAddress\", HttpContext.Connection.RemoteIpAddress?.ToString() ) );" );

            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return uiParameters;" );
            sourceCodeContextClone.DecreaseTab();
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );

            // These three methods exist in the generated class only when view security is enabled,
            // matching the SecurityGroup alias written near the top of the namespace.
            if ( sourceCodeContextClone.IdentityToken.IsViewSecurityEnabled )
            {
                output.WriteLine();
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// <summary>" );
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// Throws an exception if the user does not have access to the view" );
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// </summary>" );
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "protected void ProcessViewAuthorization( List<{0}SecurityGroup> securityGroups, string propertyId ) {{", sourceCodeContextClone.Project.ProjectName );
                sourceCodeContextClone.IncreaseTab();
                // Because && binds tighter than ||, the generated check throws when the list is
                // null, when it is empty, or when at least one group's Description differs from
                // "PrimeMover" and no group grants view authorization for propertyId. For example,
                // a list holding only groups whose Description is "PrimeMover" never throws, while
                // one group with another Description and no authorization does.
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( securityGroups == null || securityGroups.Count == 0 || securityGroups.Exists( securityGroup => securityGroup.Description != \"PrimeMover\" ) && securityGroups.All( securityGroup => !securityGroup.UserHasViewAuthorization( propertyId ) ) ) {" );
                sourceCodeContextClone.IncreaseTab();
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "throw new AuthorizationException( AuthorizationExceptionType.ViewLoad, \"Authorization Error accessing page.\" );" );
                sourceCodeContextClone.DecreaseTab();
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
                sourceCodeContextClone.DecreaseTab();
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );

                output.WriteLine();
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// <summary>" );
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// Throws an exception if the user does not have access to the view action" );
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// </summary>" );
                // Same rule as ProcessViewAuthorization, but it asks each group for view-behavior
                // authorization and throws with the ViewBehavior type instead of ViewLoad.
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "protected void ProcessViewBehaviorAuthorization( List<{0}SecurityGroup> securityGroups, string propertyId ) {{", sourceCodeContextClone.Project.ProjectName );
                sourceCodeContextClone.IncreaseTab();
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( securityGroups == null || securityGroups.Count == 0 || securityGroups.Exists( securityGroup => securityGroup.Description != \"PrimeMover\" ) && securityGroups.All( securityGroup => !securityGroup.UserHasViewBehaviorAuthorization( propertyId ) ) ) {" );
                sourceCodeContextClone.IncreaseTab();
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "throw new AuthorizationException( AuthorizationExceptionType.ViewBehavior, \"Authorization Error accessing page.\" );" );
                sourceCodeContextClone.DecreaseTab();
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
                sourceCodeContextClone.DecreaseTab();
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );

                output.WriteLine();
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// <summary>" );
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///   Retrieve security groups" );
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// </summary>" );
                // The generated GetSecurityGroups supplies the list that the two authorization
                // checks expect, and a null user is refused at once with a ViewLoad authorization
                // error.
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "protected List<{0}SecurityGroup> GetSecurityGroups( {0}User user ) {{", sourceCodeContextClone.Project.ProjectName );
                sourceCodeContextClone.IncreaseTab();

                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( user == null ) {" );
                sourceCodeContextClone.IncreaseTab();
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "throw new AuthorizationException( AuthorizationExceptionType.ViewLoad, \"Authorization Error accessing page.\" );" );
                sourceCodeContextClone.DecreaseTab();
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );

                output.WriteLine();
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "// Get security groups" );

                // All three of behavior, input and output must be non-empty for the process call
                // to be generated; if any one is missing, the method returns an empty list, which
                // the authorization checks treat as having no access and reject.
                if ( sourceCodeContextClone.IdentityToken.GetSecurityGroupsBehavior.IsNotEmpty() && sourceCodeContextClone.IdentityToken.GetSecurityGroupsBehaviorOutput.IsNotEmpty() && sourceCodeContextClone.IdentityToken.GetSecurityGroupsBehaviorInput.IsNotEmpty() )
                {
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "try {" );
                    sourceCodeContextClone.IncreaseTab();

                    // The property name is the configured behavior followed by "Process", so a
                    // behavior named "GetGroups" yields user.GetGroupsProcess, and the user is
                    // then passed in as its own input.
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "var process = user.{0}Process;", sourceCodeContextClone.IdentityToken.GetSecurityGroupsBehavior );
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "process.Inputs.{0} = user;", sourceCodeContextClone.IdentityToken.GetSecurityGroupsBehaviorInput );
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "process.StartProcessing();" );
                    output.WriteLine();

                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return process.Outputs.{0};", sourceCodeContextClone.IdentityToken.GetSecurityGroupsBehaviorOutput );

                    sourceCodeContextClone.DecreaseTab();
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
                    // Validation and ALDENOR exceptions pass through unchanged, so their callers can
                    // still tell them apart. Only other exceptions are wrapped with a
                    // security-groups message.
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "catch ( ValidationResultException ) {" );
                    sourceCodeContextClone.IncreaseTab();
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "throw;" );

                    sourceCodeContextClone.DecreaseTab();

                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "catch ( ALDENORException ) {" );
                    sourceCodeContextClone.IncreaseTab();
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "throw;" );

                    sourceCodeContextClone.DecreaseTab();
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
                    // Any other exception is wrapped in an ALDENORException, with the original
                    // kept as its inner exception.
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
                    sourceCodeContextClone.IncreaseTab();
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "throw new ALDENORException( \"Error retrieving security groups\", exception );" );

                    sourceCodeContextClone.DecreaseTab();
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
                }
                else
                {
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "// Get Security Groups Behavior was not specified." );
                    // Written directly under the "Get security groups" comment in place of the try
                    // block, so the generated method has one plain return.
                    output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return new List<{0}SecurityGroup>();", sourceCodeContextClone.Project.ProjectName );
                }

                sourceCodeContextClone.DecreaseTab();
                output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
            }

            // utility methods
            output.WriteLine();
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// <summary>" );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  Creates a System.Web.Mvc.JsonResult object that serializes the specified object to JavaScript Object Notation (JSON)" );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// </summary>" );
            // The new modifier hides the inherited Controller.Json, so calls to Json in derived
            // controllers get a plain JsonResult built from the data.
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "protected new JsonResult Json( object data ) {" );
            sourceCodeContextClone.IncreaseTab();
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return new JsonResult( data );" );
            sourceCodeContextClone.DecreaseTab();
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );

            output.WriteLine();
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// <summary>" );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// Update Session Token Timeout" );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// </summary>" );
            // The generated UpdateIdentityTokenTimeout sets the timeout on the object it is given
            // and returns that same object, so it can be used inline in a return statement.
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "protected ViewProcessUiOutputs UpdateIdentityTokenTimeout( ViewProcessUiOutputs viewProcessUiOutputs, int timeout ) {" );
            sourceCodeContextClone.IncreaseTab();
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "viewProcessUiOutputs.IdentityTokenTimeout = timeout;" );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return viewProcessUiOutputs;" );
            sourceCodeContextClone.DecreaseTab();
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );

            output.WriteLine();
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// <summary>" );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// " );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  Handles validation exceptions" );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// " );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// </summary>" );
            // The generated HandleValidationResultException logs every validation, then throws
            // only when some validation is a security error that is neither overridden nor
            // suppressed. For example, a single security error marked overridden is logged, and
            // the method returns normally so the caller carries on.
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "protected void HandleValidationResultException( ValidationResultException validationResultException, AuthorizationExceptionType authorizationExceptionType ) {" );
            sourceCodeContextClone.IncreaseTab();
            // The project name is read from the passed-in context here rather than from the copy;
            // the copy is used only for the indentation.
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "{0}Logger.LogValidationResults( validationResultException.Validations );", sourceCodeContext.Project.ProjectName );
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( validationResultException.Validations.Exists( validation => validation.IsSecurityError && !validation.IsOverridden && !validation.IsSuppressed ) ) {" );
            sourceCodeContextClone.IncreaseTab();
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "throw new AuthorizationException( authorizationExceptionType, \"Authorization Error accessing page.\" );" );
            sourceCodeContextClone.DecreaseTab();
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
            sourceCodeContextClone.DecreaseTab();
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
            // The third DecreaseTab closes the generated class, bringing indentation back to the
            // namespace level.
            sourceCodeContextClone.DecreaseTab();
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );


            // close namespace
            sourceCodeContextClone.DecreaseTab();
            // The final brace closes the namespace opened near the top; after it the indentation
            // is back at its starting amount.
            output.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );

            // The StringWriter's text is the whole generated file, which OutputClass passes
            // unchanged to FileWriter.Write.
            return output.ToString();
        }
    }
}
