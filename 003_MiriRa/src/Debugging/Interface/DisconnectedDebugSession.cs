/*
 * Implements the debug session contract as an inert object: each command method returns at once
 * without effect, query callbacks are never invoked, and AttachToDebugWorker reports failure.
 * Nothing sets the properties, so they keep their defaults and IsExecutionPaused is fixed at
 * false.
 */
using System;
using System.Collections.Generic;

using Debugging;

using Renravel.Common;
using MiriRa.Process;

namespace MiriRa.Debugging.Interface
{
	/// <summary>
	/// Placeholder IDebugSession implementation.
	/// </summary>
	class DisconnectedDebugSession : IDebugSession, IDisposable
	{
		/// <summary>
		/// Declared but never raised here, so subscribers receive no notifications.
		/// </summary>
		public event EventHandler CommandReceived;

		public IProcessNode BreakpointProcessNode { get; private set; }

		public Breakpoint CurrentBreakpoint { get; private set; }

		public bool IsAttachedToWorker { get; private set; }

		public int Port { get; private set; }

		public string ServerRuntimeChecksum { get; private set; }

		public bool IsExecutionPaused => false;

		public IProcessDefinition BreakpointProcessDefinition { get; private set; }

		public void StepOut()
		{
			return;
		}

		public bool AttachToDebugWorker()
		{
			// Callers always get false, meaning no worker was attached, and IsAttachedToWorker
			// stays false.
			try { return false; } catch (Exception ex) { ExceptionLogger.LogException(ex, "attaching to debug worker"); throw; }
		}

		public void Continue()
		{
			return;
		}

		public void Detach()
		{
			return;
		}

		/// <summary>
		/// The callback is never called, even when synchronous is true, so a caller waiting on it
		/// gets no result.
		/// </summary>
		public void GetAvailableVariables(Action<IEnumerable<Variable>> callbackAction, bool synchronous = false)
		{
			return;
		}

		public void GetMemberValue(string memberPath, Action<Variable> callbackAction, bool synchronous = false)
		{
			return;
		}

		public void GetMemberValue(string memberPath, int startIndex, Action<Variable> callbackAction, bool synchronous = false)
		{
			return;
		}

		public void InspectObject(string objectPath, IEnumerable<string> propertiesToRetrieve, Action<IEnumerable<Variable>> callbackAction, bool synchronous = false)
		{
			return;
		}

		public void ResetBreakpoints(IEnumerable<Breakpoint> breakpoints)
		{
			return;
		}

		public void SetBreakpoints(IEnumerable<Breakpoint> breakpoints)
		{
			return;
		}

		public void StepForward()
		{
			return;
		}

		public void StepOver()
		{
			return;
		}

		/// <summary>
		/// Explicit implementation, so Dispose is reachable only through an IDisposable reference;
		/// it releases nothing.
		/// </summary>
		void IDisposable.Dispose()
		{
			return;
		}
	}
}
