/*
 * Precondition checks that throw at once when a condition fails, so callers can state each rule in
 * one line. Null or empty arguments raise ArgumentException carrying the argument name. Plain null
 * and empty-string checks raise InvalidOperationException, and NullReference raises
 * NullReferenceException. The State overloads raise InvalidStateException, and their sense is
 * inverted: a true condition throws.
 */
using Renravel.Common.Attribute;
using Renravel.Common.Exception;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Renravel.Common.Utility
{
    public class Guard
    {
        [ContractAnnotation("halt <= sourceString:null")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Empty(string sourceString, string message)
        {
            // IsNullOrEmpty lets whitespace-only strings such as " " pass.
            if (string.IsNullOrEmpty(sourceString))
            {
                throw new InvalidOperationException(message);
            }
        }

        [ContractAnnotation("halt <= sourceString:null")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void EmptyArgument(string sourceString, [InvokerParameterName] string argumentName)
        {
            if (string.IsNullOrEmpty(sourceString))
            {
                throw new ArgumentException($"{argumentName} cannot be null or empty", argumentName);
            }
        }

        [ContractAnnotation("halt <= collection:null")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void EmptyArgument<TItem>([NoEnumeration] IEnumerable<TItem> collection, [InvokerParameterName] string argumentName)
        {
            if (collection.IsNullOrEmpty())
            {
                throw new ArgumentException($"{argumentName} cannot be null or empty", argumentName);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void EmptyArgument(Guid sourceGuid, [InvokerParameterName] string argumentName)
        {
            // Only Guid.Empty fails; any other value passes.
            if (sourceGuid == Guid.Empty)
            {
                throw new ArgumentException($"{argumentName} cannot be empty", argumentName);
            }
        }

        [ContractAnnotation("null => halt", true)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Null([NoEnumeration] object sourceObject)
        {
            if (sourceObject == null)
            {
                // The message is fixed and names no type. Null<TSource> with a message or
                // NullArgument<TSource> gives more context.
                throw new InvalidOperationException("The object of type cannot be null.");
            }
        }

        [ContractAnnotation("halt <= sourceObject:null")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void NullArgument<TSource>([NoEnumeration] TSource sourceObject) where TSource : class
        {
            if (sourceObject == null)
            {
                // No parameter name is passed, so the exception's ParamName stays null and only
                // the type name identifies the failing argument.
                throw new ArgumentException($"The argument of type {typeof(TSource)} cannot be null.");
            }
        }

        [ContractAnnotation("halt <= sourceObject:null")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Null<TSource>([NoEnumeration] TSource sourceObject, string message) where TSource : class
        {
            if (sourceObject == null)
            {
                throw new InvalidOperationException(message);
            }
        }

        [ContractAnnotation("halt <= sourceObject:null")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void NullReference<TSource>([NoEnumeration] TSource sourceObject, string referenceName) where TSource : class
        {
            if (sourceObject == null)
            {
                // Throws NullReferenceException rather than an argument exception, so catch blocks
                // aimed at ArgumentException do not see it.
                throw new NullReferenceException($"{referenceName} cannot be null");
            }
        }

        [ContractAnnotation("halt <= sourceObject:null")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void NullArgument<TSource>([NoEnumeration] TSource sourceObject, [InvokerParameterName] string argumentName) where TSource : class
        {
            // Only null is checked here; empty strings or collections pass this overload.
            if (sourceObject == null)
            {
                throw new ArgumentException($"{argumentName} cannot be null or empty", argumentName);
            }
        }

        [ContractAnnotation("halt <= assertion:true")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void State(bool assertion, string message)
        {
            // The flag names the failure, not the expectation. Passing true throws, so callers
            // write the invalid condition, e.g. State(count < 0, ...).
            if (assertion)
            {
                throw new InvalidStateException(message);
            }
        }

        [ContractAnnotation("halt <= assertion:true")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void State(bool assertion, Func<string> deferredMessage)
        {
            // The delegate runs only when throwing, so an expensive message is never built on the
            // success path.
            if (assertion)
            {
                throw new InvalidStateException(deferredMessage());
            }
        }

        [ContractAnnotation("halt <= predicate:true")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void State<TObject>(TObject sourceObject, Func<TObject, bool> predicate, string message)
        {
            // Same inverted sense: the object is handed to the predicate, and a true result
            // throws.
            if (predicate(sourceObject))
            {
                throw new InvalidStateException(message);
            }
        }
    }
}
