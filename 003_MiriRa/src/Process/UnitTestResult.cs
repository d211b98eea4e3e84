/*
 * Records the outcome of one named unit test as serializable data: the checked conditions with
 * their pass flags, plus validation results. AllConditionsMet reports success only when conditions
 * exist and all passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriRa.Process {
	[Serializable]
	public class UnitTestResult {
		public string TestName { get; set; }
		public List<UnitTestCondition> Conditions { get; set; }
		public List<UnitTestValidationResult> ValidationResults { get; set; }

		public bool AllConditionsMet {
			get {
				if (Conditions.IsNullOrEmpty()) {
					return false;
				}
				// LINQ All returns true on an empty sequence, so the guard above is what stops a
				// test with no conditions from counting as met.
				return Conditions.All(condition => condition.Result);
			}
		}

		public UnitTestResult(string testName) {
			TestName = testName;
			Conditions = new List<UnitTestCondition>();
			ValidationResults = new List<UnitTestValidationResult>();
		}
	}

	[Serializable]
	public class UnitTestCondition {
		public string Condition { get; set; }
		public bool Result { get; set; }
	}

	[Serializable]
	public class UnitTestValidationResult {
		public string Message { get; set; }
		public string Severity { get; set; }
		public bool IsSuppressed { get; set; }
		public bool IsOverridable { get; set; }
		public bool IsError { get; set; } 
	}
}
