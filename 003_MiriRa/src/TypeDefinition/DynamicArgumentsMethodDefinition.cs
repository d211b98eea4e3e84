/*
 * A method definition whose argument list is not fixed: it holds a function that yields the
 * arguments on demand. CreateDynamicArgumentTypedMethod calls that function and freezes the result
 * into a plain MethodDefinition with this method's name, owner and return type.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;

namespace MiriRa.TypeDefinition
{
  public class DynamicArgumentsMethodDefinition : MethodDefinition
  {
    /// <summary>
    /// Can be swapped through the public setter after construction, which changes the arguments of
    /// later snapshots.
    /// </summary>
    private Func<IEnumerable<IArgumentDefinition>> determineArgumentTypesFunction;

    public Func<IEnumerable<IArgumentDefinition>> DetermineArgumentTypesFunction
    {
      get
      {
        return determineArgumentTypesFunction;
      } // get

      set
      {
        determineArgumentTypesFunction = value;
      } // set
    } // DetermineArgumentTypesFunction


    public DynamicArgumentsMethodDefinition(String methodName, ITypeDefinition memberOwner, Func<IEnumerable<IArgumentDefinition>> determineArgumentTypesFunction, ITypeDefinition returnTypeDefinition)
      : base(methodName, memberOwner, returnTypeDefinition)
    {
      DetermineArgumentTypesFunction = determineArgumentTypesFunction;
    } // DynamicArgumentsMethodDefinition


    /// <summary>
    /// The function is invoked on every call, so each call may return a method with different
    /// arguments. A null function makes the invocation throw; that exception is logged and
    /// rethrown.
    /// </summary>
    public MethodDefinition CreateDynamicArgumentTypedMethod()
    {
      try
      {
        IEnumerable<IArgumentDefinition> arguments = DetermineArgumentTypesFunction();

        return new MethodDefinition(MemberName, MemberOwner, DataType, arguments);
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "creating the dynamic argument typed method");
        throw;
      }
    } // CreateDynamicArgumentTypedMethod

  } // DynamicArgumentsMethodDefinition
}
