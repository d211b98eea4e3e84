/*
 * Describes a method whose return type is not fixed but is worked out from the argument
 * expressions of each call. CreateTypedMethod runs the supplied function on those expressions. It
 * returns a plain MethodDefinition that carries the resulting type along with this definition's
 * name, owner and declared arguments.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using MiriRa.Expression;

namespace MiriRa.TypeDefinition
{
	public class DynamicTypeMethodDefinition : MethodDefinition
	{
		#region Fields
		private Func<IEnumerable<IExpression>, ITypeDefinition> _determineDataTypeFunction;
		#endregion

		#region Properties
		/// <summary>
		/// Each read returns a new invalid type, and any assignment is discarded, because the real
		/// type is only known per call through CreateTypedMethod.
		/// </summary>
		public override ITypeDefinition DataType
		{
			get { return new InvalidTypeDefinition(); }
			set { }
		}

		public Func<IEnumerable<IExpression>, ITypeDefinition> DetermineDataTypeFunction
		{
			get { return _determineDataTypeFunction; }
			set { _determineDataTypeFunction = value; }
		}
		#endregion

		#region Constructors

		/// <summary>
		/// The base receives a null data type because DataType is overridden above.
		/// </summary>
		public DynamicTypeMethodDefinition(String methodName, ITypeDefinition memberOwner, Func<IEnumerable<IExpression>, ITypeDefinition> determineDataType) : base(methodName, memberOwner, null)
		{
			DetermineDataTypeFunction = determineDataType;
		}

		public DynamicTypeMethodDefinition(String methodName, ITypeDefinition memberOwner, IEnumerable<IArgumentDefinition> arguments, Func<IEnumerable<IExpression>, ITypeDefinition> determineDataType) : base(methodName, memberOwner, null, arguments)
		{
			DetermineDataTypeFunction = determineDataType;
		}
		#endregion

		#region Methods
		public MethodDefinition CreateTypedMethod(IEnumerable<IExpression> arguments)
		{
			try
			{
				var dataType = DetermineDataTypeFunction.Invoke(arguments);
				return new MethodDefinition(MemberName, MemberOwner, dataType, Arguments);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "creating typed method based on the specified arguments");
				throw;
			}
		}
		#endregion
	}
}
