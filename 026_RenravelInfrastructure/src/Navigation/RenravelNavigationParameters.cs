using Prism.Regions;
using System.Runtime.CompilerServices;

namespace Renravel.Infrastructure.Navigation {

	/// <summary>Represents a parameters collection for navigating between views.</summary>
	public abstract class RenravelNavigationParameters {
		/// <summary>Initializes a new instance of the RenravelNavigationParameters class.</summary>
		/// <param name="navigationUriQueryParameters">The parameters collection.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public RenravelNavigationParameters(NavigationParameters navigationUriQueryParameters) { }

		/// <summary>Initializes a new instance of the RenravelNavigationParameters class.</summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public RenravelNavigationParameters() { }
	}
}
