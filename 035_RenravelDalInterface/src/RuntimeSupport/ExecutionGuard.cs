/*
 * Holds a static flag and a non-inlined static Initialize method with an empty body.
 */
using System.Runtime.CompilerServices;

namespace RuntimeSupport { 
    class ExecutionGuard
    {
		static bool initialized;
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void Initialize (){
		}
	}
}
