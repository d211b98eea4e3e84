/*
 * Writes a standalone DynamicDelegate.cs source file into the project's Library Utility folder.
 * OutputClass builds the path and passes the text from GenerateSource to FileWriter.Write.
 * GenerateSource emits usings, a {ProjectName}.Utility namespace and a static DynamicDelegate
 * class. That class's Invoke method looks up a public method by name on an object's runtime type,
 * builds a matching delegate and calls it with an argument array. Indentation is tracked on a copy
 * of the context, and each IncreaseTab has a matching DecreaseTab, so the final closing brace
 * lands back at the starting level.
 */
namespace VelroLor.Grammar.Entity.CSharp.Writer;

using System.IO;
using Common.Utility;

public class DynamicDelegateWriter {
	public static void OutputClass( SourceCodeContext sourceCodeContext ) {
		// Verbatim interpolation keeps the backslashes literal: with output path C:\Out and
		// project Shop the file is C:\Out\Library\Shop\Utility\DynamicDelegate.cs.
		var filePath = $@"{sourceCodeContext.OutputPath}\Library\{sourceCodeContext.Project.ProjectName}\Utility\DynamicDelegate.cs";
		var content = GenerateSource( sourceCodeContext );

		FileWriter.Write( filePath, content );
	}

	private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
		var localSourceCodeContext = sourceCodeContext.CreateCopy();

		var output = new StringWriter();

		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using System;" );
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using System.Linq;" );
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using System.Linq.Expressions;" );
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using System.Reflection;" );
		output.WriteLine();

		// Only this line takes a format argument, so its brace is doubled; every other line
		// containing braces is passed as a plain string and written verbatim.
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "namespace {0}.Utility {{", localSourceCodeContext.Project.ProjectName );
		localSourceCodeContext.IncreaseTab();

		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public static class DynamicDelegate {" );
		localSourceCodeContext.IncreaseTab();

		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// Invoked method of a type using delegate dynamic invoke" );
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );

		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"instance\">" );
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// The instance" );
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </param>" );

		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"methodName\">" );
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// The method name." );
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </param>" );

		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"parameters\">" );
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// Invoked method of a type using delegate dynamic invoke" );
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public static object Invoke( object instance, string methodName, object[] parameters ) {" );
		localSourceCodeContext.IncreaseTab();

		// In the generated Invoke, instance must be non-null even for static methods, because the
		// method is looked up on its runtime type. GetMethod(string) finds public methods only and
		// throws AmbiguousMatchException when the name is overloaded.
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "var objectType = instance.GetType();" );
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "MethodInfo methodInfo = objectType.GetMethod( methodName );" );
		output.WriteLine();

		// A name with no public match becomes a MissingMethodException naming the type and method.
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "if ( methodInfo == null ) {" );
		localSourceCodeContext.IncreaseTab();

		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "throw new MissingMethodException( objectType.Name, methodName );" );

		localSourceCodeContext.DecreaseTab();
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
		output.WriteLine();

		// The delegate type comes from the method's parameter types followed by its return type.
		// Expression.GetDelegateType turns that list into a Func, or into an Action for a void
		// return; int Add(int, int) yields Func<int, int, int>. Static methods bind with a null
		// target and instance methods bind to the given instance.
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "Delegate @delegate = Delegate.CreateDelegate(" );
		localSourceCodeContext.IncreaseTab();

		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "Expression.GetDelegateType(" );
		localSourceCodeContext.IncreaseTab();

		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "( from parameter in methodInfo.GetParameters()" );
		// The select clause sits one tab deeper than from, and the tab drops back before .Concat;
		// this only shapes the emitted layout.
		localSourceCodeContext.IncreaseTab();

		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "select parameter.ParameterType ) " );
		localSourceCodeContext.DecreaseTab();

		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + ".Concat(new[] { methodInfo.ReturnType })" );
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + ".ToArray() ), " );

		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "methodInfo.IsStatic ? null : instance," );
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "methodInfo );" );

		// Two DecreaseTab calls undo the CreateDelegate and GetDelegateType indents and return to
		// method-body level for the return statement.
		localSourceCodeContext.DecreaseTab();
		localSourceCodeContext.DecreaseTab();

		// DynamicInvoke checks the argument array against the delegate's parameters and wraps any
		// exception thrown by the target in TargetInvocationException.
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return @delegate.DynamicInvoke( parameters );" );

		// The three closing braces close Invoke, the class and the namespace, each one tab
		// shallower than the one before.
		localSourceCodeContext.DecreaseTab();
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
		
		localSourceCodeContext.DecreaseTab();
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );

		localSourceCodeContext.DecreaseTab();
		output.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );

		return output.ToString();
	}
}
