/*
 * SOAP simple-type description. The Base setter passes the current and the new value to
 * SoapTypeResolver.Resolve and stores its result, and ToString shows only the name.
 */
using System;
using System.Runtime.CompilerServices;

namespace Renravel.Common.Utility.ExternalBehavior.SoapService
{
	public class SoapSimpleType
	{
		private String _base;
		private String _name;

		public String Name
		{
			get => _name;
			set => _name = value;
		}

		public String Base
		{
			get => _base;
			set => _base = SoapTypeResolver.Resolve(_base, value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override String ToString()
		{
			return $"Name: {Name}";
		}
	}
}
