/*
 * Generates the C# source of a DataMaintenanceUtility class for the target project and writes it
 * under the project's Library Utility folder. OutputClass builds the destination path, gets the
 * text from GenerateSource and hands both to FileWriter.Write. GenerateSource writes one line at a
 * time into a StringWriter, indenting each line by the context's current indentation amount. It
 * works on a copy of the context, so its tab changes never reach the caller's context.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using System.IO;
using System.Linq;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
	public class DataMaintenanceUtilityWriter {
		public static void OutputClass(SourceCodeContext sourceCodeContext) {
			// Separators are hard-coded backslashes, so OutputPath "Out" with ProjectName "Shop"
			// gives "Out\Library\Shop\Utility\DataMaintenanceUtility.cs".
			var fileDestination = string.Format("{0}\\Library\\{1}\\Utility\\DataMaintenanceUtility.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName);
			var source = GenerateSource(sourceCodeContext);

			FileWriter.Write(fileDestination, source);
		}

		private static string GenerateSource(SourceCodeContext sourceCodeContext) {
			var buffer = new StringWriter();
			// The generated lines start at whatever indentation the incoming context already has,
			// not at zero.
			var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "using System.Collections.Generic;");
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "using System.Data.Entity.Migrations;");
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "using System.Data.Entity.Migrations.Infrastructure;");
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "using System.Linq;");
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "using System.Reflection;");
			buffer.WriteLine();
			// The "using {0}.Repository" line brings in DbContextManager, which the generated
			// PreloadViews calls.
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "using {0}.Repository;", sourceCodeContextCopy.Project.ProjectName);
			buffer.WriteLine();
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "namespace {0}.Utility {{", sourceCodeContextCopy.Project.ProjectName);
			// Every IncreaseTab before an opened block is matched by a DecreaseTab before its
			// closing brace; dropping one would shift every later line.
			sourceCodeContextCopy.IncreaseTab();
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "public class DataMaintenanceUtility {");
			sourceCodeContextCopy.IncreaseTab();
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "public string GetSchemaScript() {");
			sourceCodeContextCopy.IncreaseTab();
			// The generated GetSchemaScript passes null as both source and target migration to
			// ScriptUpdate and returns the resulting script text.
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "var configuration = new Migrations.Configuration();");
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "var dbMigrator = new DbMigrator( configuration );");
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "var scriptor = new MigratorScriptingDecorator( dbMigrator );");
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return scriptor.ScriptUpdate( null, null );");
			sourceCodeContextCopy.DecreaseTab();
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "}");
			buffer.WriteLine();
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "public void PreloadViews() {");
			sourceCodeContextCopy.IncreaseTab();
			// The generated PreloadViews calls PreloadViews on the context returned by
			// DbContextManager.GetThreadSafeContext().
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "DbContextManager.GetThreadSafeContext().PreloadViews();");
			sourceCodeContextCopy.DecreaseTab();
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "}");
			buffer.WriteLine();
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "public List<string> GetTableNames() {");
			sourceCodeContextCopy.IncreaseTab();
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "var types = Assembly.GetExecutingAssembly().GetTypes();");
			// A type counts as a table only if it is not abstract, its name does not end in
			// "History", it has an ObjectId property, and a type named its full name plus
			// "History" exists; so Shop.Model.Order with Shop.Model.OrderHistory is listed, while
			// OrderHistory itself is not.
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "var tableTypes = types.Where( type => !type.IsAbstract && !type.Name.EndsWith( \"History\" ) && type.GetProperty( \"ObjectId\" ) != null && types.Any( targetType => targetType.FullName == type.FullName + \"History\" ) );");
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return tableTypes.Select( type => BuildFullyQualifiedTableName( type.Namespace, type.Name ) ).ToList();");
			sourceCodeContextCopy.DecreaseTab();
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "}");
			buffer.WriteLine();
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "private string BuildFullyQualifiedTableName( string namespaceName, string name ) {");
			sourceCodeContextCopy.IncreaseTab();
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "string schemaName;");
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "var namespaceParts = namespaceName.Split( '.' );");
			// Schema comes from the namespace: "Shop.Sales" gives "ShopSales", while "Shop.Model"
			// and a one-part "Shop" both give "Shop"; Order in Shop.Sales becomes
			// "[ShopSales].[Order]".
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "if( namespaceParts.Length > 1 && namespaceParts[1] != \"Model\" ) {");
			sourceCodeContextCopy.IncreaseTab();
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "schemaName = string.Format( \"{0}{1}\", namespaceParts[0], namespaceParts[1] );");
			sourceCodeContextCopy.DecreaseTab();
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "}");
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "else {");
			sourceCodeContextCopy.IncreaseTab();
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "schemaName = namespaceParts[0];");
			sourceCodeContextCopy.DecreaseTab();
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "}");
			buffer.WriteLine();
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "return string.Format( \"[{0}].[{1}]\", schemaName, name );");
			// The three closing braces end the helper method, the class and the namespace in that
			// order, each after a DecreaseTab.
			sourceCodeContextCopy.DecreaseTab();
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "}");
			sourceCodeContextCopy.DecreaseTab();
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "}");
			sourceCodeContextCopy.DecreaseTab();
			buffer.WriteLine("".PadLeft(sourceCodeContextCopy.CurrentIndentationAmount) + "}");

			return buffer.ToString();
		}
	}
}
