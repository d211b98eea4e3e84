/*
 * Generates the C# source text of a FileController class for an ASP.NET Core web project and
 * writes it to Web\Controllers\FileController.cs under the context's output path. OutputClass
 * builds the file name, gets the full text from GenerateSource, and passes both to FileWriter.
 * GenerateSource changes indentation only on the object returned by CreateCopy, not on the context
 * passed in. Each emitted line is prefixed with spaces up to that object's current indentation, so
 * every IncreaseTab must be paired with a DecreaseTab in the same order that the generated braces
 * open and close. The generated controller reads UI parameters and uploaded files from the request
 * form, describes the uploads as nested UiParameter trees, saves files under the web root, and
 * lists the files in a web-root directory.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VelroLor.Grammar.View.CSharp.Writer.BaseClass {
	/// <summary>
	/// Holds no state of its own: both members are static, and everything they need comes from the
	/// context argument.
	/// </summary>
	public class FileControllerWriter {
		#region OutputClass Method
		public static void OutputClass(SourceCodeContext sourceCodeContext) {
			// The relative part uses backslashes, so the result is a Windows-style path; for
			// example, an output path of "C:\out" gives
			// "C:\out\Web\Controllers\FileController.cs".
			string fileName = string.Format("{0}\\Web\\Controllers\\FileController.cs", sourceCodeContext.OutputPath);
			// The whole text is built in memory before FileWriter is called, so if generation
			// throws (for example, when no qualified name contains "User"), nothing is written.
			string sourceCode = GenerateSource(sourceCodeContext);
			FileWriter.Write(fileName, sourceCode);
		} // OutputClass
		#endregion OutputClass Method

		#region GenerateSource Method
		/// <summary>
		/// Builds the text line by line in a StringWriter. Each line is "".PadLeft(n) (n spaces)
		/// followed by a literal, where n is the copy's CurrentIndentationAmount, so the nesting in
		/// the output follows the IncreaseTab and DecreaseTab calls in this method.
		/// </summary>
		private static string GenerateSource(SourceCodeContext sourceCodeContext) {
			StringWriter codeWriter = new StringWriter();
			// All IncreaseTab and DecreaseTab calls below go to the object returned here, not to
			// the sourceCodeContext parameter.
			SourceCodeContext sccCopy = sourceCodeContext.CreateCopy();

			// The using directives are written at the starting indentation, before any IncreaseTab
			// call.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "using System;");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "using System.Collections.Generic;");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "using System.IO;");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "using System.Linq;");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "using System.Threading.Tasks;");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "using System.Text.Json;");
			codeWriter.WriteLine();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "using Microsoft.AspNetCore.Hosting;");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "using Microsoft.AspNetCore.Mvc;");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "using Microsoft.Extensions.Primitives;");
			codeWriter.WriteLine();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "using VelroLor.Core.Configuration;");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "using VelroLor.Core.Utility;", sccCopy.Project.ProjectName);
			codeWriter.WriteLine();
			// With an extra argument, TextWriter.WriteLine treats the string as a format string
			// and fills {0} with the project name; for example, "Shop" gives "using
			// Shop.UiModel;".
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "using {0}.UiModel;", sccCopy.Project.ProjectName);
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "using {0}.Utility;", sccCopy.Project.ProjectName);
			// Duplicates are detected by Namespace, but the emitted directive uses
			// ModelSpecificNamespace; two qualified names with the same Namespace produce a single
			// using line, taken from the first of them.
			List<string> addedNamespaces = new List<string>();
			foreach (QualifiedName renravelProvidedQualifiedName in sccCopy.Project.RenravelProvidedQualifiedNames) {
				if (!addedNamespaces.Contains(renravelProvidedQualifiedName.Namespace)) {
					codeWriter.WriteLine("using {0};", renravelProvidedQualifiedName.ModelSpecificNamespace);
					addedNamespaces.Add(renravelProvidedQualifiedName.Namespace);
				}
			}
			codeWriter.WriteLine();

			// Because this call passes an argument, "{{" is a format escape and becomes a single
			// "{"; for example, "Shop" gives "namespace Shop.View.Controllers {". The IncreaseTab
			// after it indents everything inside the namespace.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "namespace {0}.View.Controllers {{", sccCopy.Project.ProjectName);
			sccCopy.IncreaseTab();
			// Takes the first provided qualified name whose Name contains "User" as an ordinal,
			// case-sensitive substring, so any name containing "User" can match. Enumerable.First
			// throws InvalidOperationException when none matches, which stops generation.
			QualifiedName userQualifiedName = sccCopy.Project.RenravelProvidedQualifiedNames.First(renravelProvidedQualifiedName => renravelProvidedQualifiedName.Name.Contains("User"));
			// Both aliases are written inside the namespace block. The Task alias makes Task in
			// the generated code resolve to System.Threading.Tasks.Task even if another imported
			// namespace also declares a Task.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "using User = {0};", userQualifiedName.ModelSpecificQualifiedName);
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "using Task = System.Threading.Tasks.Task;");
			codeWriter.WriteLine();

			// Opens the class body; the following IncreaseTab indents the members one level past
			// the namespace.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "public class FileController : BaseController {");
			sccCopy.IncreaseTab();

			// The injected web host environment supplies WebRootPath, which is the starting point
			// for every path that the generated save, listing and root-check methods build.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "private readonly IWebHostEnvironment _webHostEnvironment;");
			codeWriter.WriteLine();

			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "public FileController( IWebHostEnvironment webHostEnvironment ) {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "_webHostEnvironment = webHostEnvironment;");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			codeWriter.WriteLine();

			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "/// <summary>");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "///");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "/// Gets UiParameters from the request");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "///");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "/// </summary>");
			// The generated method reads the "UiParameters" form field as JSON. When the field is
			// missing, Request.Form yields StringValues.Empty and the method returns a new empty
			// list. Malformed JSON makes JsonSerializer throw.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "protected List<UiParameter> GetUiParameters() {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var jsonUiParameters = Request.Form[\"UiParameters\"];");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "if ( !jsonUiParameters.Equals( StringValues.Empty ) ) {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "return  JsonSerializer.Deserialize<List<UiParameter>>( jsonUiParameters.ToString() );");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "return new List<UiParameter>();");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			codeWriter.WriteLine();

			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "/// <summary>");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "///");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "/// Processes file upload");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "///");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "/// </summary>");
			// The generated method builds a tree: a root "MediaFiles" parameter with one
			// "MediaFile" child for each non-null uploaded file, each holding Id, DisplayName,
			// FileName, FileExtension, Content (with a nested Base64Content), ContentType,
			// Location and ContentLength. It only reads the request; SaveUploadedFiles later uses
			// this tree to find each file's stored name and location.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "protected UiParameter ProcessFileUpload() {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "// Build MediaFiles UiParameter");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var mediaFilesUiParameter = new UiParameter {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "Name = \"MediaFiles\",");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "Value = null,");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "UiParameters = new List<UiParameter>()");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "};");
			codeWriter.WriteLine();

			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "// Get Request Properties");
			// Both flags are compared with the exact string "Yes"; any other value, including a
			// missing field, counts as no.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var saveToDisk = Request.Form[\"SaveToDisk\"];");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var appendGuid = Request.Form[\"AppendGuid\"];");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var uploadDirectory = Request.Form[\"UploadDirectory\"];");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var uploadedFiles = Request.Form.Files;");
			codeWriter.WriteLine();

			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "// Process each file");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "for ( var fileIndex = 0; fileIndex < uploadedFiles.Count; fileIndex++ ) {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var uploadedFile = uploadedFiles[fileIndex];");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "if ( uploadedFile != null ) {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "// Build file name");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var fileName = uploadedFile.FileName;");
			// A GUID is added only when the file goes to disk and AppendGuid is "Yes"; for
			// example, "report.pdf" becomes "report_<guid>.pdf", with the GUID in its default
			// hyphenated 36-character form.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "if ( saveToDisk == \"Yes\" && appendGuid == \"Yes\" ) {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var fileNameWithoutExtension = Path.GetFileNameWithoutExtension( fileName );");
			// This WriteLine call has a single argument, so the string is not treated as a format
			// string and "{0}_{1}" reaches the output unchanged. Adding a format argument to this
			// call would turn those braces into placeholders for the writer.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "fileName = fileName.Replace( fileNameWithoutExtension, string.Format( \"{0}_{1}\", fileNameWithoutExtension, Guid.NewGuid() ) );");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			codeWriter.WriteLine();

			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "// Build file content");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var content = string.Empty;");
			// When the file is not saved to disk, its bytes are read into memory and carried as
			// base64 in Content; when it is saved, content stays empty and SaveUploadedFiles
			// writes the bytes later. Base64 grows the data by a third, so 3000 bytes become 4000
			// characters.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "if ( saveToDisk != \"Yes\" ) {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var fileByteArray = new byte[uploadedFile.Length];");
			// The loop is needed because Stream.Read may return fewer bytes than requested; it
			// stops once the buffer is full or Read returns 0. The whole using block is emitted as
			// one line.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "using ( var fileStream = uploadedFile.OpenReadStream() ) { var offset = 0; var bytesRead = 0; while ( offset < fileByteArray.Length && ( bytesRead = fileStream.Read( fileByteArray, offset, fileByteArray.Length - offset ) ) > 0 ) { offset += bytesRead; } }");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "content = Convert.ToBase64String( fileByteArray, 0, fileByteArray.Length );");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			codeWriter.WriteLine();

			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "// Build file extension");
			// Path.GetExtension keeps the dot and the original case; "Photo.JPG" yields ".JPG",
			// which becomes "jpg". A name with no extension yields an empty string, which is left
			// unchanged.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var fileExtension = Path.GetExtension( fileName );");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "if ( !string.IsNullOrEmpty( fileExtension ) ) {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "fileExtension = fileExtension.Replace( \".\", string.Empty ).ToLower();");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			codeWriter.WriteLine();

			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "// Build remaining media file properties");
			// DisplayName is derived from fileName after any GUID was appended, so it includes the
			// suffix in that case. ContentLength is the byte count as a decimal string; 2048 bytes
			// give "2048".
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var displayName = Path.GetFileNameWithoutExtension( fileName );");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var contentType = uploadedFile.ContentType;");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var contentLength = Convert.ToString( uploadedFile.Length );");
			codeWriter.WriteLine();

			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "// Create UI parameters");
			// Id is always emitted as an empty string, and Location carries the raw
			// UploadDirectory form value. Each "new UiParameter {" below is paired with an
			// IncreaseTab and its closing brace with a DecreaseTab; the final "} );" closes the
			// Add call.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "mediaFilesUiParameter.UiParameters.Add( new UiParameter {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "Name = \"MediaFile\",");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "Value = null,");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "UiParameters = new List<UiParameter> {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "new UiParameter {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "Name = \"Id\",");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "Value = \"\",");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "UiParameters = null");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "},");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "new UiParameter {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "Name = \"DisplayName\",");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "Value = displayName,");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "UiParameters = null");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "},");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "new UiParameter {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "Name = \"FileName\",");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "Value = fileName,");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "UiParameters = null");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "},");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "new UiParameter {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "Name = \"FileExtension\",");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "Value = fileExtension,");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "UiParameters = null");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "},");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "new UiParameter {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "Name = \"Content\",");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "Value = null,");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "UiParameters = new List<UiParameter> {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "new UiParameter {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "Name = \"Base64Content\",");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "Value = content,");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "UiParameters = null");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "},");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "new UiParameter {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "Name = \"ContentType\",");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "Value = contentType,");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "UiParameters = null");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "},");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "new UiParameter {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "Name = \"Location\",");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "Value = uploadDirectory,");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "UiParameters = null");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "},");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "new UiParameter {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "Name = \"ContentLength\",");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "Value = contentLength,");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "UiParameters = null");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			sccCopy.DecreaseTab();
			// The three closers here end, in order, the Add call, the null check and the for loop.
			// Each DecreaseTab before them brings the indentation back to the level of the
			// matching opener.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "} );");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			codeWriter.WriteLine();

			// Null entries in Files are skipped, so the tree can have fewer children than
			// Files.Count; with no files, its child list is empty.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "return mediaFilesUiParameter;");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			codeWriter.WriteLine();

			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "/// <summary>");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "///  ");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "///  Save uploaded files");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "///  ");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "/// </summary>");
			// The generated method writes files only when SaveToDisk is "Yes". It expects the tree
			// that ProcessFileUpload returned for the same request, because it looks up each
			// uploaded file's entry there to get the stored name and directory.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "protected async Task SaveUploadedFiles( UiParameter mediaFilesUiParameter ) {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "if ( Request.Form[\"SaveToDisk\"] == \"Yes\" ) {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "if ( mediaFilesUiParameter.UiParameters != null ) {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var uploadedFiles = Request.Form.Files;");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "for ( var fileIndex = 0; fileIndex < uploadedFiles.Count; fileIndex++ ) {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var uploadedFile = uploadedFiles[fileIndex];");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "if ( uploadedFile != null ) {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "// Get original file name");
			// The original name is read from the uploaded file again, because the tree entry may
			// hold a GUID-suffixed name.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var originalFileNameWithoutExtension = Path.GetFileNameWithoutExtension( uploadedFile.FileName );");
			codeWriter.WriteLine();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "// Build file extension");
			// The extension is lowercased and stripped of its dot. The suffix match below ignores
			// case, and an empty extension matches any stored name.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var fileExtension = Path.GetExtension( uploadedFile.FileName );");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "if ( !string.IsNullOrEmpty( fileExtension ) ) {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "fileExtension = fileExtension.Replace( \".\", string.Empty ).ToLower();");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			codeWriter.WriteLine();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "// Find UiParameter with original file name");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "// A GUID may have been added during upload process");
			// The upload step may have turned "photo.jpg" into "photo_<guid>.jpg", so the entry is
			// matched by the original base name, alone or followed by an underscore and a GUID,
			// and by the extension as a case-insensitive suffix. First throws when no entry
			// matches.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var mediaUiParameter = mediaFilesUiParameter.UiParameters.First( uiParameter => { var storedFileName = UiParameter.GetString( uiParameter.UiParameters, \"FileName\" ); var storedNameWithoutExtension = Path.GetFileNameWithoutExtension( storedFileName ); return ( storedNameWithoutExtension == originalFileNameWithoutExtension || ( storedNameWithoutExtension.StartsWith( originalFileNameWithoutExtension + \"_\" ) && Guid.TryParse( storedNameWithoutExtension.Substring( originalFileNameWithoutExtension.Length + 1 ), out _ ) ) ) && storedFileName.EndsWith( fileExtension, StringComparison.OrdinalIgnoreCase ); } );");
			codeWriter.WriteLine();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "// Create path");
			// The name and location come from the matched tree entry, so a GUID added during
			// upload is kept in the name of the saved file.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var fileName = UiParameter.GetString( mediaUiParameter.UiParameters, \"FileName\" );");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var location = UiParameter.GetString( mediaUiParameter.UiParameters, \"Location\" );");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var saveLocation = _webHostEnvironment.WebRootPath + \"\\\\\" + location;");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var path = Path.Combine( saveLocation, fileName );");
			// Both the directory and the full file path go through IsUnderWebRoot. A location such
			// as "..\other" resolves to "C:\site\other", which fails the check, and the exception
			// is thrown before any directory is created or file is written.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "if ( !IsUnderWebRoot( saveLocation ) || !IsUnderWebRoot( path ) ) {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "throw new InvalidOperationException( \"Upload location is outside the web root.\" );");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			codeWriter.WriteLine();
			// Directory creation comes only after the root check, so within this method it happens
			// only for locations that passed that check.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "if ( !Directory.Exists( saveLocation ) ) {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "Directory.CreateDirectory( saveLocation );");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			codeWriter.WriteLine();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "// Save file");
			// FileMode.Create replaces an existing file with the same name. The using declaration
			// disposes the stream when the enclosing if block ends, after CopyToAsync has
			// finished.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "using var stream = new FileStream( path, FileMode.Create );");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "await uploadedFile.CopyToAsync( stream );");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			codeWriter.WriteLine();

			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "/// <summary>");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "///");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "/// Processes file download");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "///");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "/// </summary>");
			// The generated method returns bare file names from the top level of a directory under
			// the web root. It returns an empty list if the directory resolves outside the root or
			// does not exist. Each filter is a separate search pattern, so a file matching both
			// "*.txt" and "a*" appears twice; a null or empty filter list uses "*".
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "protected List<string> LoadFileDownloadDirectory( string fileDirectory, List<string> fileFilters ) {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var files = new List<string>();");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var qualifiedFileDirectory = _webHostEnvironment.WebRootPath + \"\\\\\" + fileDirectory;");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "if ( IsUnderWebRoot( qualifiedFileDirectory ) && Directory.Exists( qualifiedFileDirectory ) ) {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "if ( fileFilters != null && fileFilters.Any() ) {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "foreach ( var fileFilter in fileFilters ) {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "files.AddRange( Directory.EnumerateFiles( qualifiedFileDirectory, fileFilter, SearchOption.TopDirectoryOnly ).Select( Path.GetFileName ).ToList() );");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "else {");
			sccCopy.IncreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "files.AddRange( Directory.EnumerateFiles( qualifiedFileDirectory, \"*\", SearchOption.TopDirectoryOnly ).Select( Path.GetFileName ).ToList() );");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "return files;");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			codeWriter.WriteLine();

			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "/// <summary>");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "///");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "/// Determines whether a path resolves to a location under the web root");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "///");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "/// </summary>");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "private bool IsUnderWebRoot( string path ) {");
			sccCopy.IncreaseTab();
			// A backslash is appended before GetFullPath so that the prefix test needs a separator
			// after the root. For example, with root "C:\site\wwwroot", the path
			// "C:\site\wwwroot2\x" does not start with "C:\site\wwwroot\" and is rejected. The
			// comparison ignores case.
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "var webRootPath = Path.GetFullPath( _webHostEnvironment.WebRootPath + \"\\\\\" );");
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "return Path.GetFullPath( path ).StartsWith( webRootPath, StringComparison.OrdinalIgnoreCase );");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			// These last two closers end the class and the namespace, returning the copy to its
			// starting indentation.
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");
			sccCopy.DecreaseTab();
			codeWriter.WriteLine("".PadLeft(sccCopy.CurrentIndentationAmount) + "}");



			// The result is everything written to the StringWriter, with lines ended by the
			// writer's default newline, Environment.NewLine.
			return codeWriter.ToString();
		}
		#endregion GenerateSource Method
	} // FileControllerWriter
} // VelroLor.Grammar.View.CSharp.Writer.BaseClass
