using System;
using System.IO;
using System.Reflection;
using System.Security;
using Microsoft;

namespace EvneVex.Utility
{
	/// <summary>
	/// Utility methods for discovering information via reflection.
	/// </summary>
	public static class ReflectionUtilities
	{
		/// <summary>
		/// Gets the path to the assembly this code is running in.
		/// </summary>
		private static string ThisAsmPath { get; set; }

		/// <summary>
		/// Initialize this class.
		/// </summary>
		static ReflectionUtilities()
		{
			// Resolved once per domain; the sandbox domain uses this directory as its application
			// base so the proxy type can be found there.
			ThisAsmPath = typeof(ReflectionUtilities).Assembly.Location;
		}

		/// <summary>
		/// Process an assembly in a safe (sandboxed) manner.
		/// </summary>
		/// <param name="asmFilePath">The file containing the specified assembly.</param>
		/// <param name="handler">The code to invoke to process the assembly.</param>
		/// <param name="args">The argument to pass to the handler.</param>
		/// <returns>The result of the handler, or null upon failure.</returns>
		public static object ProcessAssembly(
			string asmFilePath,
			ReflectionUtilityHandler handler,
			object args)
		{
			// Defaults to a reflection-only load, so the handler can inspect the assembly's
			// metadata but cannot run its code.
			return ProcessAssembly(asmFilePath, handler, args, false);
		}

		/// <summary>
		/// Process an assembly in a safe (sandboxed) manner.
		/// </summary>
		/// <param name="asmFilePath">The file containing the specified assembly.</param>
		/// <param name="handler">The code to invoke to process the assembly.</param>
		/// <param name="args">The argument to pass to the handler.</param>
		/// <param name="loadForExecution">whether to load the assembly full-trust to run code contained in the
		/// assembly or just for reflection.</param>
		/// <returns>The result of the handler, or null upon failure.</returns>
		public static object ProcessAssembly(
			string asmFilePath,
			ReflectionUtilityHandler handler,
			object args,
			bool loadForExecution)
		{
			if (asmFilePath == null)
				throw new ArgumentNullException("asmFilePath");
			if (handler == null)
				throw new ArgumentNullException("handler");

			// Checked up front so a missing file surfaces as an exception here instead of a null
			// result from inside the sandbox.
			if (!File.Exists(asmFilePath))
				throw new FileNotFoundException(
					"The specified assembly file does not exist.",
					Path.GetFileName(asmFilePath));

			// Set up AppDomain and security policy.
			AppDomain appDomain = AppDomain.CreateDomain(
				"ReflectionUtility Domain", // friendly name
				null, // evidence
				Path.GetDirectoryName(ThisAsmPath), // appBasePath
				string.Empty, // appRelativeSearchPath
				false);

			// The finally block unloads the domain on every path, so anything the handler loaded
			// goes away with it.
			try
			{
				// Give the sandbox a chance to load this assembly.
				AppDomain.CurrentDomain.AssemblyResolve += delegate (
					object sender,
					ResolveEventArgs eventArgs)
				{
					AssemblyName asmName = new AssemblyName(eventArgs.Name);
					// Matches on the simple name only, so any version or key of this assembly
					// resolves to the file at ThisAsmPath.
					if (asmName.Name == Path.GetFileNameWithoutExtension(ThisAsmPath))
					{
						return Assembly.LoadFrom(ThisAsmPath);
					}

					return null;
				};

				Type proxyType = typeof(ReflectionUtilityProxy);
				// The cast yields null if the created object is not a ReflectionUtilityProxy, and
				// the method then returns null.
				var loader = appDomain.CreateInstanceFromAndUnwrap(
					proxyType.Assembly.Location,
					proxyType.FullName) as ReflectionUtilityProxy;

				if (null != loader)
				{
					// The handler and args cross the domain boundary, so they must be serializable
					// or MarshalByRefObject.
					return loader.ProcessAssembly(
						asmFilePath,
						handler,
						args,
						loadForExecution);
				}
			}
			finally
			{
				// Runs even if proxy creation throws; no objects from the sandbox may be used
				// after this point.
				AppDomain.Unload(appDomain);
			}

			return null;
		}

		/// <summary>
		/// Proxy for performing Reflection in a sandbox.
		/// </summary>
		private class ReflectionUtilityProxy : MarshalByRefObject
		{
			/// <summary>
			/// Entry point for the Reflection proxy in the sandbox.
			/// </summary>
			/// <param name="asmFilePath">The file containing the specified assembly.</param>
			/// <param name="handler">The code to invoke to process the assembly.</param>
			/// <param name="args">The argument to pass to the handler.</param>
			/// <param name="loadForExecution">whether to load the assembly full-trust to run code contained in the
			/// assembly or just for reflection.</param>
			/// <returns>The result of the handler, or null upon failure.</returns>
			internal object ProcessAssembly(
				string asmFilePath,
				ReflectionUtilityHandler handler,
				object args,
				bool loadForExecution)
			{
				// Every exception from loading or from the handler is swallowed and reported as
				// null, so callers cannot tell a failure from a handler that returned null.
				try
				{
					Assembly asm;
					if (loadForExecution)
					{
						// A full load can run the assembly's code, including static constructors
						// invoked by the handler.
						asm = Assembly.LoadFrom(asmFilePath);
					}
					else
					{
						// Reflection-only assemblies can be inspected but not executed; their
						// dependencies are not resolved automatically.
						asm = Assembly.ReflectionOnlyLoadFrom(asmFilePath);
					}

					return handler(asmFilePath, asm, args);
				}
				catch
				{
					return null;
				}
			}
		}
	}
}
