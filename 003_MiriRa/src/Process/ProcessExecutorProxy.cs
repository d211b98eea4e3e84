/*
 * Loads a compiled assembly and the other DLLs in its folder, runs a named process type from it
 * through reflection, and turns what that process leaves in its Outputs property into a
 * ProcessExecutionResult. Process is the entry point. It checks its arguments, loads the
 * assemblies, optionally waits for a debugging client, then calls ExecuteProcess, which creates
 * the type, invokes StartProcessing and reads Outputs. The output object is used twice: its text
 * is stripped of bookkeeping elements for SerializedOutput, and it is parsed for validations and
 * read by reflection for test assertions. Sibling DLLs go into a cache that the AssemblyResolve
 * handler serves by full name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Utility;

namespace MiriRa.Process
{
	[Serializable]
	public class ProcessExecutorProxy : MarshalByRefObject
	{
		#region Constructors

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ProcessExecutorProxy() => _binaryCache = new Dictionary<string, Assembly>();

		#endregion

		#region Methods

		/// <summary>
		/// Returns null when the process leaves Outputs null. Every exception, including argument
		/// and load failures, is logged with the three names and rethrown with its original stack.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ProcessExecutionResult Process(string processNamespace, string processName, string assemblyFile, string projectName, int debugPort)
		{
			try
			{
				Guard.EmptyArgument(processNamespace, nameof(processNamespace));
				Guard.EmptyArgument(processName, nameof(processName));
				Guard.EmptyArgument(assemblyFile, nameof(assemblyFile));

				// Null means no DLL path in the folder equalled assemblyFile under a
				// case-insensitive comparison.
				var currentAssembly = LoadAssemblies(assemblyFile);
				if (currentAssembly == null)
					throw new InvalidOperationException("Unable to load assembly: " + assemblyFile);

				// Debugging
				using (ClientAttach(debugPort))
				{
					var result = ExecuteProcess(currentAssembly, processNamespace, processName, projectName);

                    const long MaximumResultSize = 10048576;
                    if (!string.IsNullOrEmpty(result?.SerializedOutput) && result.SerializedOutput.Length > MaximumResultSize)
                    {
                        throw new NotSupportedException("Output returned by the process exceeds supported limits");
                    }

                    return result;
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, $"executing process [process name: {processName}, namespace {processNamespace}, assembly file {assemblyFile}]");

				throw;
			}
		}

		/// <summary>
		/// Finds an already loaded debugging server assembly, starts its DebugWorker on the port by
		/// reflection, and waits for a client. ClientAttached is checked before each pause. With
		/// attempts at 26, the counter test passes for i = 0 through 26, so the loop sleeps at most
		/// 27 times at 100 ms, about 2.7 seconds. It then continues whether or not a client came. A
		/// port of zero or below, or a missing assembly or type, yields null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static IDisposable ClientAttach(int port)
		{
			IDisposable instance = null;
			if (port > 0)
			{
				var executingAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(assembly => assembly.GetName().Name == "Renravel.DebuggingServer");
				if (executingAssembly != null)
				{
					var type = executingAssembly.GetTypes().FirstOrDefault(t => t.Name == "DebugWorker");
					if (type != null)
					{
						var initializeServerMethod = type.GetMethod("InitializeServer", BindingFlags.Static | BindingFlags.Public);
						initializeServerMethod?.Invoke(null, new object[] { port, string.Empty });

						var currentProperty = type.GetProperty("Current", BindingFlags.Static | BindingFlags.Public | BindingFlags.GetProperty);
						instance = currentProperty.GetValue(null, null) as IDisposable;

						var i = 0;
						var attempts = 26;
						while (!((dynamic)instance).ClientAttached && i++ <= attempts)
						{
							Thread.Sleep(100);
						}
					}
				}
			}

			return instance;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private UnitTestValidationResult ExtractUnitTestValidationResult(XElement validationResult)
		{
			return new UnitTestValidationResult
			{
				IsError = ReadBoolFromElement(validationResult, "IsErrorId"),
				Message = ReadStringFromElement(validationResult, "Message"),
				Severity = ReadStringFromElement(validationResult, "SeverityLevel"),

				// Suppressible attributes
				IsSuppressed = ReadCompositeBoolFromElement(validationResult, "IsSuppressed"),
				IsOverridable = ReadCompositeBoolFromElement(validationResult, "IsOverridable")
			};
		}

		/// <summary>
		/// Loads every DLL beside currentFile. The file matching currentFile is returned. Every
		/// other file is cached under its FullName, and a later file with the same name replaces
		/// the earlier one.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private Assembly LoadAssemblies(string currentFile)
		{
			AppDomain.CurrentDomain.AssemblyResolve += CurrentAppDomain_AssemblyResolve;

			Assembly target = null;
			var path = Path.GetDirectoryName(currentFile);
			if (path != null)
			{
				foreach (var file in Directory.EnumerateFiles(path, "*.dll"))
				{
					if (file.Equals(currentFile, StringComparison.InvariantCultureIgnoreCase))
					{
						target = Assembly.LoadFrom(file);
					}
					else
					{
						var assembly = Assembly.LoadFrom(file);
						_binaryCache[assembly.FullName] = assembly;
					}
				}
			}

			return target;
		}

		/// <summary>
		/// The output's text must be well-formed XML, or Parse throws. Text nodes directly under
		/// the root are dropped, while text inside child elements stays. Elements named by
		/// IsSystemElement are removed at any depth. Both lists are built with ToList before
		/// removing, so the tree is not changed while the query still walks it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetFormattedProcessOutput(object processOutput)
		{
			var processOutputDoc = XDocument.Parse(Convert.ToString(processOutput));
			if (processOutputDoc.Root != null)
			{
				var invalidNodes = processOutputDoc.Root.DescendantNodes().OfType<XText>().Where(node => node.Parent == processOutputDoc.Root).ToList();
				foreach (var node in invalidNodes)
					node.Remove();

				var invalidElements = processOutputDoc.Root.DescendantNodes().OfType<XElement>().Where(IsSystemElement).ToList();
                foreach (var element in invalidElements)
                    element.Remove();
			}

		    return Convert.ToString(processOutputDoc);
		}

		/// <summary>
		/// Names are compared with no XML namespace, so a namespaced ObjectId would not match.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsSystemElement(XElement element)
		{
			return element.Name == "ObjectId" ||
				   element.Name == "InMemoryState" ||
				   element.Name == "EventRegistrationId" ||
				   element.Name == "Id";
		}

		/// <summary>
		/// Parses the output again for its Validations/ValidationResult children, then reads its
		/// Tests property. For namespacePrefix Acme and processName Order, the type used is
		/// Acme.Process.OrderProcessOutputs. A Tests value that is not enumerable, including null,
		/// leaves TestResults empty.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private ProcessExecutionResult ExtractProcessResults(string namespacePrefix, string processName, Assembly currentAssembly, object streamResult, string projectName)
		{
			var result = new ProcessExecutionResult();

			var validationDoc = XDocument.Parse(Convert.ToString(streamResult));
			if (validationDoc.Root != null)
			{
				var validationResultsElement = validationDoc.Root.Element("Validations");
				if (validationResultsElement != null)
				{
					foreach (var validationResult in validationResultsElement.Elements("ValidationResult"))
					{
						result.ValidationResults.Add(ExtractUnitTestValidationResult(validationResult));
					}
				}
			}

			var testOutputTypeName = namespacePrefix + ".Process." + processName + "ProcessOutputs";

			if (GetPropertyValueFromObject(currentAssembly, testOutputTypeName, "Tests", streamResult) is IEnumerable tests)
			{
				foreach (var testResult in tests)
				{
					result.TestResults.Add(ExtractUnitTestResult(currentAssembly, projectName, testResult));
				}
			}

			return result;
		}

		/// <summary>
		/// Each assertion becomes one condition of a single result named Test Result. When
		/// TestAssertions is not enumerable, this returns null, and the caller still adds that null
		/// to TestResults.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private UnitTestResult ExtractUnitTestResult(Assembly currentAssembly, string projectName, object testResult)
		{
			var testAssertions = GetPropertyValueFromObject(currentAssembly, projectName + ".Utility.Test", "TestAssertions", testResult) as IEnumerable;
			if (testAssertions != null)
			{
				var testAssertionResult = new UnitTestResult("Test Result");

				foreach (var testAssertion in testAssertions)
				{
					testAssertionResult.Conditions.Add(ExtractUnitTestCondition(currentAssembly, projectName, testAssertion));
				}

				return testAssertionResult;
			}

			return null;
		}

		/// <summary>
		/// Result must read True or False in any case. A null converts to an empty string, which
		/// bool.Parse rejects.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private UnitTestCondition ExtractUnitTestCondition(Assembly currentAssembly, string projectName, object testAssertion)
		{
			var expression = GetPropertyValueFromObject(currentAssembly, projectName + ".Utility.TestAssertion", "Expression", testAssertion);
			var result = GetPropertyValueFromObject(currentAssembly, projectName + ".Utility.TestAssertion", "Result", testAssertion);

			return new UnitTestCondition
			{
				Condition = ClauseFriendly(Convert.ToString(expression)),
				Result = bool.Parse(Convert.ToString(result))
			};
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string ClauseFriendly(string input)
		{
			var resultStr = input;
			resultStr = ClauseExpressionConvertion(resultStr);
			resultStr = ClauseParameterConvertion(resultStr);
			return resultStr;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string ClauseExpressionConvertion(string input)
		{
			var resultStr = input;
			resultStr = ReplaceExpression(resultStr, ProcessIlKeywordProviderService.IsEqualTo);
			resultStr = ReplaceExpression(resultStr, ProcessIlKeywordProviderService.IsNotEqualTo);
			resultStr = ReplaceExpression(resultStr, ProcessIlKeywordProviderService.StartsWith);
			resultStr = ReplaceExpression(resultStr, ProcessIlKeywordProviderService.Contains);
			resultStr = ReplaceExpression(resultStr, ProcessIlKeywordProviderService.EndsWith);
			resultStr = ReplaceExpression(resultStr, ProcessIlKeywordProviderService.IsGreaterThan);
			resultStr = ReplaceExpression(resultStr, ProcessIlKeywordProviderService.IsGreaterThanOrEqualTo);
			resultStr = ReplaceExpression(resultStr, ProcessIlKeywordProviderService.IsNotEqualTo);
			resultStr = ReplaceExpression(resultStr, ProcessIlKeywordProviderService.IsLessThan);
			resultStr = ReplaceExpression(resultStr, ProcessIlKeywordProviderService.IsLessThanOrEqualTo);
			return resultStr;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string ClauseParameterConvertion(string input)
		{
			var resultStr = input;
			resultStr = ReplaceParameter(resultStr, ProcessIlKeywordProviderService.IsMissing);
			resultStr = ReplaceParameter(resultStr, ProcessIlKeywordProviderService.IsNotMissing);
			return resultStr;
		}

		/// <summary>
		/// Matches the keyword only with a whitespace character on each side. It replaces the
		/// keyword and both of those characters with the keyword's SplitCamelCase form in lower
		/// case, padded by single spaces. The keyword text is read as regular expression syntax.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string ReplaceExpression(string targetString, string expression)
		{
			var pattern = string.Format("\\s{0}\\s", expression);
			var replacement = $" {expression.SplitCamelCase().ToLower()} ";
			return System.Text.RegularExpressions.Regex.Replace(targetString, pattern, replacement);
		}

		/// <summary>
		/// When the keyword is followed by parentheses with whitespace inside each end, the whole
		/// input becomes the captured inner text, a space and the keyword's lowered SplitCamelCase
		/// form. With no match, the input is returned unchanged. For K( Amount ), the greedy group
		/// backs off to leave one space and the closing parenthesis, so it captures Amount and the
		/// result is Amount plus K's lowered form.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string ReplaceParameter(string targetString, string parameter)
		{
			var result = targetString;
			var pattern = $"{parameter}\\(\\s+(?<parameter>.*)\\s+\\)";
			var match = System.Text.RegularExpressions.Regex.Match(targetString, pattern);
			var parameterName = match.Groups["parameter"].Value;

			if (!parameterName.IsNullOrEmpty())
			{
				var parameterReplacement = $"{parameter.SplitCamelCase().ToLower()}";
				result = $"{match.Groups["parameter"]} {parameterReplacement}";
			}

			return result;
		}

		/// <summary>
		/// Only the exact text 1 counts as true. A missing element, or text such as true, gives
		/// false.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ReadBoolFromElement(XElement element, string attributeName)
		{
			var valueElement = element.Element(attributeName);
			return valueElement != null && valueElement.Value == "1";
		}

		/// <summary>
		/// Applies the same rule one level deeper, to the Id child of the named element.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ReadCompositeBoolFromElement(XElement element, string attributeName)
		{
			var comp = element.Element(attributeName);
			return comp != null && ReadBoolFromElement(comp, "Id");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string ReadStringFromElement(XElement element, string attributeName)
		{
			var msg = element.Element(attributeName);
			return msg?.Value;
		}

		/// <summary>
		/// The class must exist in the assembly. Only public instance properties declared on the
		/// class itself are found, so inherited ones are not.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private object GetPropertyValueFromObject(Assembly currentAssembly, string fullyQualifiedClassName, string propertyName, object targetObject)
		{
			var type = currentAssembly.GetType(fullyQualifiedClassName);
			return GetPropertyValueFromObject(type, propertyName, targetObject);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private object GetPropertyValueFromObject(Type type, string propertyName, object targetObject)
		{
			var member = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
			return member.GetValue(targetObject, null);
		}

		/// <summary>
		/// Builds {processNamespace}.Process.{processName}Process, creates it with its
		/// parameterless constructor and invokes StartProcessing with no arguments.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private ProcessExecutionResult ExecuteProcess(Assembly currentAssembly, string processNamespace, string processName, string projectName)
		{
			Guard.NullArgument(currentAssembly, nameof(currentAssembly));
			Guard.EmptyArgument(processNamespace, nameof(processNamespace));
			Guard.EmptyArgument(processName, nameof(processName));

			var typeName = processNamespace + ".Process." + processName + "Process";

			var type = currentAssembly.GetType(typeName);
			if (type == null)
				throw new InvalidOperationException("Process does not exist " + typeName);

			var process = Activator.CreateInstance(type);
			var startProcessing = type.GetMethod("StartProcessing");

			var validationResultExceptionName = projectName + ".CustomException.ValidationResultException";
			var validationResultExceptionType = currentAssembly.GetType(validationResultExceptionName);

			// Reflection wraps whatever StartProcessing throws in TargetInvocationException. When
			// the inner exception passes IsInstanceOf for the project's ValidationResultException
			// type, execution goes on and reads Outputs, so the recorded validations are still
			// collected. Every other exception is rethrown.
			try
			{
				startProcessing.Invoke(process, null);
			}
			catch (TargetInvocationException ex)
			{
				if (!ex.InnerException.IsInstanceOf(validationResultExceptionType))
					throw;
			}
			var processOutput = GetPropertyValueFromObject(type, "Outputs", process);
			if (processOutput == null)
				return null;
			var formattedOuts = GetFormattedProcessOutput(processOutput);
			var results = ExtractProcessResults(processNamespace, processName, currentAssembly, processOutput, projectName);
			results.SerializedOutput = formattedOuts;
			return results;
		}

		/// <summary>
		/// Returns a cached assembly only when the requested name equals its FullName exactly.
		/// Returning null leaves the request unresolved by this handler.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private Assembly CurrentAppDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			return _binaryCache.ContainsKey(args.Name) ? _binaryCache[args.Name] : null;
		}

		#endregion

		/// <summary>
		/// Left out when the proxy itself is serialized. LoadAssemblies fills it and the resolve
		/// handler reads it.
		/// </summary>
		[NonSerialized]
		private readonly Dictionary<string, Assembly> _binaryCache;
	}
}
