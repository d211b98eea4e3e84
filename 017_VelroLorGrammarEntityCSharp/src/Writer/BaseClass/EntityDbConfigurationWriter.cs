/*
 * Generates the source of an EntityDbConfiguration class that derives from Entity Framework's
 * DbConfiguration; its constructor registers the SQL Server provider services. OutputClass forms
 * the path under Library\<project>\Repository, has GenerateSource build the text and hands both to
 * FileWriter.Write. GenerateSource writes the usings, namespace, class and constructor in that
 * order, indenting through the context returned by CreateCopy, then closes the constructor, class
 * and namespace in reverse.
 */
using System.IO;

using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass
{
	public class EntityDbConfigurationWriter
	{
		#region OutputClass
		public static void OutputClass(SourceCodeContext sourceCodeContext)
		{
            // For OutputPath C:\Gen and ProjectName Shop, this yields
            // C:\Gen\Library\Shop\Repository\EntityDbConfiguration.cs.
            string outputFile = string.Format(@"{0}\Library\{1}\Repository\EntityDbConfiguration.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName);

			string codeText = EntityDbConfigurationWriter.GenerateSource( sourceCodeContext );

            FileWriter.Write( outputFile, codeText );
		}
		#endregion

		private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
			var outputStream = new StringWriter();

			SourceCodeContext localCodeContext = sourceCodeContext.CreateCopy();
			//----------------------------------------------------------------
			// using statements
			//----------------------------------------------------------------
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "using System.Data.Entity;");
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "using System.Data.Entity.SqlServer;");
			outputStream.WriteLine();

			//----------------------------------------------------------------
			// namespace and class begin
			//----------------------------------------------------------------
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "namespace {0}.Repository {{", localCodeContext.Project.ProjectName );
			localCodeContext.IncreaseTab();

            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "public class EntityDbConfiguration : DbConfiguration {");
			localCodeContext.IncreaseTab();

			//------------------------------------------------------------------------------
            // Write constructor
			//------------------------------------------------------------------------------
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "public EntityDbConfiguration() {");
			localCodeContext.IncreaseTab();
            // Emitted call: SetProviderServices maps SqlProviderServices.ProviderInvariantName to
            // SqlProviderServices.Instance. This is why the System.Data.Entity.SqlServer using is
            // emitted next to System.Data.Entity.
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "SetProviderServices( SqlProviderServices.ProviderInvariantName, SqlProviderServices.Instance );");

			localCodeContext.DecreaseTab();
			outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "}");

			//------------------------------------------------------------------------------
			// Close namespace/class
			//------------------------------------------------------------------------------
			localCodeContext.DecreaseTab();
			// The constructor's brace was closed above at the class-body indent; these two
			// decreases step back out through the class and then the namespace.
			outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "}");

			localCodeContext.DecreaseTab();
			outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "}");
			
			return outputStream.ToString();
		}
	}

}
