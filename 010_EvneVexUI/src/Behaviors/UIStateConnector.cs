using System;

namespace EvneVex.UI.Behaviors
{
	/// <summary>
	/// Serves as a mediator to save State between other classes.
	/// </summary>
	public class UIStateConnector
	{
		internal Func<object> Getter { get; set; }

		internal Action<object> Setter { get; set; }

		/// <summary>
		/// Gets the current UI state.
		/// </summary>
		public object GetState()
		{
			// Returns null while no element is attached.
			return Getter?.Invoke();
		}

		private object _state;

		/// <summary>
		/// Sets the current UI state.
		/// </summary>
		public void SetState(object state)
		{
			// With no element attached the state is stored and marked pending, then applied once
			// an element connects.
			if (Setter == null)
			{
				_state = state;
				HasPendingState = true;
			}
			else
			{
				Setter(state);
				HasPendingState = false;
			}
		}

		internal bool HasPendingState { get; private set; }

		/// <summary>
		/// Restores any saved state.
		/// </summary>
		public void RestoreSavedState()
		{
			// A null saved state is never reapplied.
			if (_state != null)
				SetState(_state);
		}

		/// <summary>
		/// Caches the current state for later retrieval.
		/// </summary>
		public void SaveCurrentState()
		{
			// Overwrites the cached state, and stores null when no element is attached.
			_state = GetState();
		}
	}
}
