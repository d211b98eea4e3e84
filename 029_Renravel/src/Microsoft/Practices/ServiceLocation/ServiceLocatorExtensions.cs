/*
 * Each method looks up a Unity container through the given service locator and passes the call on
 * to the matching ContainerExtensions.ParameterizedResolve overload, with the same type arguments
 * and parameters in the same order. The methods share no state, and the container is fetched again
 * on every call rather than kept.
 */
using CommonServiceLocator;
using Renravel.Common.Extension;
using System;
using System.Runtime.CompilerServices;

namespace Microsoft.Practices.ServiceLocation
{
	public static class ServiceLocatorExtensions
	{
		/// <summary>
		/// NoInlining keeps the JIT from inlining this method, so it stays a separate frame on the
		/// call stack.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TType ParameterizedResolve<TType>(this IServiceLocator serviceLocator)
		{
			// Only the result type is given, with no constructor parameter, so the arguments of
			// this call come down to the container.
			return ContainerExtensions.ParameterizedResolve<TType>(serviceLocator.GetInstance<Unity.IUnityContainer>());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TType ParameterizedResolve<TType, TParam>(this IServiceLocator serviceLocator, TParam parameter)
		{
			return ContainerExtensions.ParameterizedResolve<TType, TParam>(serviceLocator.GetInstance<Unity.IUnityContainer>(), parameter);
		}

		/// <summary>
		/// The type to build is chosen at run time, so the result comes back as object and the
		/// caller must cast it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object ParameterizedResolve<TParam>(this IServiceLocator serviceLocator, Type typeToResolve, TParam parameter)
		{
			return ContainerExtensions.ParameterizedResolve<TParam>(serviceLocator.GetInstance<Unity.IUnityContainer>(), typeToResolve, parameter);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TType ParameterizedResolve<TType, TParam1, TParam2>(this IServiceLocator serviceLocator, TParam1 parameter1, TParam2 parameter2)
		{
			return ContainerExtensions.ParameterizedResolve<TType, TParam1, TParam2>(serviceLocator.GetInstance<Unity.IUnityContainer>(), parameter1, parameter2);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TType ParameterizedResolve<TType, TParam1, TParam2, TParam3>(this IServiceLocator serviceLocator, TParam1 parameter1, TParam2 parameter2, TParam3 parameter3)
		{
			return ContainerExtensions.ParameterizedResolve<TType, TParam1, TParam2, TParam3>(serviceLocator.GetInstance<Unity.IUnityContainer>(), parameter1, parameter2, parameter3);
		}

		/// <summary>
		/// This overload takes the most parameters, four.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TType ParameterizedResolve<TType, TParam1, TParam2, TParam3, TParam4>(this IServiceLocator serviceLocator, TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4)
		{
			return ContainerExtensions.ParameterizedResolve<TType, TParam1, TParam2, TParam3, TParam4>(serviceLocator.GetInstance<Unity.IUnityContainer>(), param1, param2, param3, param4);
		}
	}
}
