/*
 * Provides one shared marker object, created once by the static constructor and returned by Value;
 * the private constructor stops outside code from making others.
 */
using System.Runtime.CompilerServices;

namespace Debugging
{
	public class Undefined
	{
		private static readonly Undefined _value;

		public static Undefined Value
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _value;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Undefined()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			return "<Undefined>";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static Undefined()
		{
			_value = new Undefined();
		}
	}
}
