/*
 * Turns integer metadata tokens into runtime type and field handles. It resolves them against the
 * first module of the assembly that contains this class, held in a static handle. Calls made
 * before that handle exists cannot resolve anything.
 */
using System;
using System.Runtime.CompilerServices;

namespace MetadataSupport { 
    class MetadataTokenResolver {
		/// <summary>
		/// Set once when the type initializes; a token must belong to this module, or the framework
		/// lookup throws instead of returning a handle.
		/// </summary>
		internal static System.ModuleHandle moduleHandle = typeof(MetadataSupport.MetadataTokenResolver).Assembly.GetModules()[0].ModuleHandle;
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static RuntimeTypeHandle ResolveTypeHandle (int token){
		return moduleHandle.GetRuntimeTypeHandleFromMetadataToken (token);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static RuntimeFieldHandle ResolveFieldHandle (int token){
		return moduleHandle.GetRuntimeFieldHandleFromMetadataToken (token);
		}
	}
}
