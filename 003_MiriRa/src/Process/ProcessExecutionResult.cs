/*
 * Holds what one process run produced: the cleaned XML output text plus lists of unit test results
 * and validation results. The constructor starts both lists empty, so results can be appended
 * straight away. Because the class is serializable and not a MarshalByRefObject, an instance
 * returned across a remoting boundary is copied by value.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MiriRa.Process
{
	[System.Serializable]
	public class ProcessExecutionResult
	{
		#region Fields

		/// <summary>
		/// Stays null until SerializedOutput is assigned.
		/// </summary>
		private string _serializedOuputs;
		private List<UnitTestResult> _testResults;
		private List<UnitTestValidationResult> _validationResults;

		#endregion

		#region Constructors

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ProcessExecutionResult()
		{
			TestResults = new List<UnitTestResult>();
			ValidationResults = new List<UnitTestValidationResult>();
		}

		#endregion

		#region Properties

		public string SerializedOutput
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _serializedOuputs; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _serializedOuputs = value; }
		}

		public List<UnitTestResult> TestResults
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _testResults; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _testResults = value; }
		}

		public List<UnitTestValidationResult> ValidationResults
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _validationResults; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _validationResults = value; }
		}

		#endregion
	}
}
