/*
 * Holds one enumeration row as a string-to-string dictionary of data values, tied to an owning
 * entity definition and optionally to the definition it was merged from. Each setter returns early
 * on an unchanged value and otherwise raises PropertyChanged. The Owner, DataValues and MergedFrom
 * setters first pass IsImmutable to a guard, and DataValues also passes IsMerged, so the order of
 * assignments in the constructor and in CopyTo matters.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Entity;

namespace MiriRa.Enumeration
{
	public class EnumerationEntry : IEntityDataItem, INotifyPropertyChanged
	{
		/// <summary>
		/// May be null: the constructor accepts a null dictionary, and the setter's equality check
		/// then returns early.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, string> m_dataValues;
		private IEntityDefinition m_mergedFrom;
		private IEntityDefinition m_owner;
		private Identifier m_id;
		private bool m_isImmutable;

		public event PropertyChangedEventHandler PropertyChanged;

		public Identifier Id
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.m_id;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				EnumerationEntry variable = this;
				// Uses Identifier's == operator, so what counts as unchanged depends on how
				// Identifier defines it.
				if (this.m_id == value)
					return;
				this.m_id = value;
				variable.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Id)));
			}
		}

		public bool IsImmutable
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.m_isImmutable;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				EnumerationEntry variable = this;
				if (this.m_isImmutable == value)
					return;
				this.m_isImmutable = value;
				variable.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsImmutable)));
			}
		}

		public IEntityDefinition Owner
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.m_owner;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				EnumerationEntry variable = this;
				if (Equals(this.m_owner, value))
					return;
				Renravel.Common.Utility.Guard.State(this.IsImmutable, "Cannot modify an immutable entity entry.");
				this.m_owner = value;
				variable.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Owner)));
			}
		}

		public System.Collections.Generic.Dictionary<string, string> DataValues
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.m_dataValues;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				EnumerationEntry variable = this;
				if (Equals(this.m_dataValues, value))
					return;
				Renravel.Common.Utility.Guard.State(this.IsImmutable, "Cannot modify an immutable enumeration entry.");
				// Because of this IsMerged check, DataValues has to be assigned before MergedFrom
				// when building an entry.
				Renravel.Common.Utility.Guard.State(this.IsMerged, "Cannot changed the DataValues of merged enumeration entry.");
				this.m_dataValues = value;
				variable.OnPropertyChanged(new PropertyChangedEventArgs(nameof(DataValues)));
			}
		}

		public IEntityDefinition MergedFrom
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.m_mergedFrom;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				EnumerationEntry variable = this;
				if (Equals(this.m_mergedFrom, value))
					return;
				Renravel.Common.Utility.Guard.State(this.IsImmutable, "Cannot modify an immutable entity entry.");
				this.m_mergedFrom = value;
				// IsMerged is derived from MergedFrom, so change events for both names are raised.
				variable.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsMerged)));
				variable.OnPropertyChanged(new PropertyChangedEventArgs(nameof(MergedFrom)));
			}
		}

		public bool IsMerged
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.MergedFrom != null;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public EnumerationEntry(IEntityDefinition owner, System.Collections.Generic.Dictionary<string, string> dataValues)
		{
			Renravel.Common.Utility.Guard.NullArgument<IEntityDefinition>(owner);
			// The Id setter has no guard. Owner and DataValues are then set while the new entry is
			// still mutable and unmerged, so their guards see default values.
			this.Id = new GuidIdentifier(System.Guid.NewGuid());
			this.Owner = owner;
			this.DataValues = dataValues;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public EnumerationEntry CopyTo(IEntityDefinition newOwner)
		{
			try
			{
				System.Collections.Generic.Dictionary<string, string> dataValues = new System.Collections.Generic.Dictionary<string, string>();
				// Copies the pairs into a new dictionary so the copy does not share the source's
				// dictionary; a null DataValues makes this loop throw, and the catch logs and
				// rethrows.
				foreach (System.Collections.Generic.KeyValuePair<string, string> dataValue in this.DataValues)
					dataValues.Add(dataValue.Key, dataValue.Value);
				// The initializer runs after the constructor in written order: MergedFrom is set
				// while the copy is still mutable, then IsImmutable follows the new owner. Id then
				// replaces the fresh Guid with the source's Id, so the original and the copy share
				// an identity.
				return new EnumerationEntry(newOwner, dataValues)
				{
					MergedFrom = this.MergedFrom,
					IsImmutable = newOwner.IsImmutable,
					Id = this.Id
				};
			}
			catch (System.Exception ex)
			{
				Renravel.Common.ExceptionLogger.LogException(ex, "copying enumeration into entity [{0}]", newOwner);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			// Copies the handler to a local so that an unsubscribe between the null check and the
			// call cannot leave it null.
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
				handler(this, eventArgs);
		}
	}
}
