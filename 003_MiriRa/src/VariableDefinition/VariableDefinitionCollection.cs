using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using Renravel.Common;
using Renravel.Common.Collection;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.VariableDefinition
{
	/// <summary>
	/// A collection of local variable definitions.
	/// </summary>
	public partial class VariableDefinitionCollection : IVariableDefinitionCollection
	{
		/// <summary>
		/// Gets or sets a flag determining if this collection is immutable.
		/// </summary>
		public bool IsImmutable
		{
			// Reads the flag only; the stored dictionaries may already be frozen clones from an
			// earlier switch to immutable.
			get => isImmutable;
			set
			{
				// The flag is stored before the early return, so setting it to false keeps
				// whatever dictionaries are currently held and does not thaw them.
				isImmutable = value;

				if ( !isImmutable )
				{
					return;
				}

				// Freezing swaps in new dictionaries of cloned, individually frozen definitions.
				// Definitions that callers obtained earlier stay the original instances and are
				// never frozen by this setter.
				var immutableVariables = new OrderedDictionary<string, IVariableDefinition>();
				foreach ( var pair in variableDefinitions )
				{
					immutableVariables[ pair.Key ] = (IVariableDefinition)pair.Value.Clone();
					( (IImmutableObject)immutableVariables[ pair.Key ] ).IsImmutable = true;
				}

				// Static definitions are frozen the same way, in their own dictionary, so the
				// static and non-static lookups stay separate.
				var immutableStaticVariables = new OrderedDictionary<string, IVariableDefinition>();
				foreach ( var pair in staticVariableDefinitions )
				{
					immutableStaticVariables[ pair.Key ] = (IVariableDefinition)pair.Value.Clone();
					( (IImmutableObject)immutableStaticVariables[ pair.Key ] ).IsImmutable = true;
				}

				// Both fields are replaced only after both clones succeed. A failing Clone leaves
				// the old dictionaries in place, but the flag has already been set.
				variableDefinitions = immutableVariables;
				staticVariableDefinitions = immutableStaticVariables;
			}
		}

		/// <summary>
		/// Gets the searcher to use for searching for variable definitions matching a criteria.
		/// </summary>
		public IVariableDefinitionCollectionSearcher Searcher
		{
			get => searcher;
			set
			{
				// Checked before assignment, so a rejected call leaves the current searcher
				// unchanged.
				Guard.State( IsImmutable, "Cannot modify an immutable variable collection." );

				searcher = value;
			}
		}

		/// <summary>
		/// Gets or sets a flag determining if this collection is a clone of another collection.
		/// </summary>
		public bool IsClone
		{
			get => isClone;
			set => isClone = value;
		}

		/// <summary>
		/// Occurs when a change occurs to the collection.
		/// </summary>
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>
		/// Creates a new, empty instance of the VariableCollection class.
		/// </summary>
		public VariableDefinitionCollection()
			: this(new OrderedDictionary<string, IVariableDefinition>(), new OrderedDictionary<string, IVariableDefinition>())
		{
		}

		/// <summary>
		/// Creates a new instance of the VariableCollection class.
		/// </summary>
		public VariableDefinitionCollection( IEnumerable<IVariableDefinition> variableDefinitions )
			: this()
		{
			// A null sequence yields an empty collection. Each item goes through
			// AddVariableDefinition, so the same static and duplicate rules apply as for later
			// additions.
			if ( variableDefinitions != null )
			{
				foreach ( var variableDefinition in variableDefinitions )
				{
					AddVariableDefinition( variableDefinition );
				}
			}
		}

		/// <summary>
		/// Private constructor to facilitate cloning.
		/// </summary>
		private VariableDefinitionCollection( OrderedDictionary<string, IVariableDefinition> variableDefinitions, OrderedDictionary<string, IVariableDefinition> staticVariableDefinitions )
		{
			// The dictionaries are taken as given and not copied, so the caller must not keep
			// using them. Clone passes freshly built ones.
			this.variableDefinitions = variableDefinitions;
			this.staticVariableDefinitions = staticVariableDefinitions;

			// Each collection gets its own searcher bound to itself, so a clone never resolves
			// names against its source.
			searcher = new VariableDefinitionCollectionSearcher( this );
		}

		#region IVariableDefinitionCollection Members

		/// <summary>
		/// Gets a variable definition with the specified name, or null if none is found.
		/// </summary>
		public IVariableDefinition this[ string variableName ]
		{
			get
			{
				// Non-static names are looked up first, so a non-static variable hides a static
				// one with the same name. An unknown name gives null rather than throwing.
				if ( variableDefinitions.TryGetValue( variableName, out IVariableDefinition variableDefinition ) )
				{
					return variableDefinition;
				}

				if ( staticVariableDefinitions.TryGetValue( variableName, out variableDefinition ) )
				{
					return variableDefinition;
				}

				return null;
			}
		}

		/// <summary>
		/// Adds a variable to the collection.
		/// 
		/// This method can be used to import a variable into a local scope.
		/// </summary>
		/// <param name="variableDefinition">The variable definition to add to this collection.</param>
		/// <returns></returns>
		public IVariableDefinitionCollection AddVariableDefinition( IVariableDefinition variableDefinition )
		{
			try
			{
				// Both checks run before anything is stored, so a rejected call leaves the
				// collection unchanged.
				Guard.NullArgument( variableDefinition );
				Guard.State( IsImmutable, "Cannot modify an immutable variable collection." );

				// Import static variables
				if ( variableDefinition.IsStatic )
				{
					// Static definitions are set by indexer, so a later static definition with the
					// same name replaces the earlier one without any CanAlter check.
					staticVariableDefinitions[ variableDefinition.MemberName ] = variableDefinition;
				}

				// Import non-static variables
				else
				{
					// For a name already present, a new definition is skipped only when neither
					// the old nor the new one can be altered. Any other pair replaces the existing
					// entry.
					if ( variableDefinitions.TryGetValue( variableDefinition.MemberName, out var existingVariableDefinition ) )
					{
						// Keep existing 'unable to alter' variables
						if ( !existingVariableDefinition.CanAlter && !variableDefinition.CanAlter )
						{
							return this;
						}
					}

					variableDefinitions[ variableDefinition.MemberName ] = variableDefinition;
				}

				return this;
			}
			catch ( Exception exception )
			{
				// Logged here and rethrown, so callers still see the original exception.
				ExceptionLogger.LogException( exception, "adding variable [{0}]", variableDefinition );
				throw;
			}
		}

		#endregion



		#region ICloneable Members

		/// <summary>
		/// Creates a clone of the collection.
		/// </summary>
		public object Clone()
		{
			try
			{
				// Every definition is cloned, so changes to the clone's definitions never reach
				// this collection.
				var variableDefinitions = new OrderedDictionary<string, IVariableDefinition>();
				foreach ( var pair in this.variableDefinitions )
				{
					variableDefinitions[ pair.Key ] = (IVariableDefinition)pair.Value.Clone();
				}

				var staticVariableDefinitions = new OrderedDictionary<string, IVariableDefinition>();
				foreach ( var pair in this.staticVariableDefinitions )
				{
					staticVariableDefinitions[ pair.Key ] = (IVariableDefinition)pair.Value.Clone();
				}

				// Setting IsImmutable to false hits the early return in its setter, so no second
				// round of cloning happens. IsClone marks the copy for callers.
				return new VariableDefinitionCollection( variableDefinitions, staticVariableDefinitions )
				{ IsImmutable = false, IsClone = true };
			}
			catch ( Exception exception )
			{
				ExceptionLogger.LogException( exception, "cloning variable definition collection" );
				throw;
			}
		}

		#endregion



		#region IEnumerable<IVariableDefinition> Members

		/// <summary>
		/// Defines a variable of the specified name and ITypeDefinition.
		/// </summary>
		/// <param name="name">The name of the variable.</param>
		/// <param name="typeDefinition">The type definition of the variable.</param>
		/// <param name="variableType">The type of the variable.</param>
		public void DefineVariable( string name, ITypeDefinition typeDefinition, VariableType variableType )
		{
			try
			{
				Guard.EmptyArgument( name, nameof( name ) );
				Guard.NullArgument( typeDefinition );
				Guard.State( IsImmutable, "Cannot modify an immutable variable collection." );

				// The argument checks repeat in the overload, so this call adds nothing beyond
				// defaulting the classification to None.
				DefineVariable( name, typeDefinition, variableType, VariableClassificationType.None );
			}
			catch ( Exception exception )
			{
				ExceptionLogger.LogException( exception, "defining [{0}] variable [{1}] of type [{2}]", variableType, name, typeDefinition );
				throw;
			}
		}

		/// <summary>
		/// Gets an enumerator for the variables in this collection.
		/// </summary>
		/// <returns></returns>
		public IEnumerator<IVariableDefinition> GetEnumerator()
		{
			try
			{
				// Enumerates a snapshot list, so the collection can be changed while a caller
				// iterates. Non-static variables come first, then static ones.
				var enumerableVariableDefinitions = new List<IVariableDefinition>();

				foreach ( var variableDefinition in variableDefinitions.Values )
				{
					enumerableVariableDefinitions.Add( variableDefinition );
				}

				foreach ( var variableDefinition in staticVariableDefinitions.Values )
				{
					enumerableVariableDefinitions.Add( variableDefinition );
				}

				return enumerableVariableDefinitions.GetEnumerator();
			}
			catch ( Exception exception )
			{
				ExceptionLogger.LogException( exception, "getting enumerator" );
				throw;
			}
		}
		#endregion



		#region IVariableDefinitionCollection Members

		/// <summary>
		/// Gets the non-static variable with the specified name.
		/// </summary>
		/// <param name="variableName">The name of the variable to get.</param>
		/// <returns></returns>
		public IVariableDefinition GetNonStaticVariable( string variableName )
		{
			try
			{
				// Looks only at non-static definitions, unlike the indexer, which falls back to
				// static ones.
				if ( variableDefinitions.TryGetValue( variableName, out var variableDefinition ) )
				{
					return variableDefinition;
				}

				return null;
			}
			catch ( Exception exception )
			{
				ExceptionLogger.LogException( exception, "getting non-static variable [{0}]", variableName );
				throw;
			}
		}

		/// <summary>
		/// Undefines a variable in the collection with the specified name.
		/// 
		/// This method can be used to remove an imported variable from the local scope.
		/// </summary>
		/// <param name="variableName">The name of the variable to undefine.</param>
		public void UndefineVariable( string variableName )
		{
			try
			{
				Guard.State( IsImmutable, "Cannot modify an immutable variable collection." );

				// The non-static entry is checked and removed before the static one is looked at.
				// If the static check throws, the non-static removal has already happened.
				if ( variableDefinitions.TryGetValue( variableName, out var variableDefinition ) )
				{
					Guard.State( !variableDefinition.CanAlter, "Cannot alter variable." );
				}

				variableDefinitions.Remove( variableName );

				// A name can exist in both dictionaries, and both entries are removed when the
				// checks pass.
				if ( staticVariableDefinitions.TryGetValue( variableName, out variableDefinition ) )
				{
					Guard.State( !variableDefinition.CanAlter, "Cannot alter variable." );
				}

				staticVariableDefinitions.Remove( variableName );
			}
			catch ( Exception exception )
			{
				ExceptionLogger.LogException( exception, "undefining variable [{0}]", variableName );
				throw;
			}
		}
		#endregion


		
		#region IEnumerable Members

		/// <summary>
		/// Gets the enumerator for this collection.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		/// <summary>
		/// Gets the static variable with the specified name.
		/// </summary>
		/// <param name="variableName">The name of the static variable to get.</param>
		/// <returns></returns>
		public IVariableDefinition GetStaticVariable( string variableName )
		{
			try
			{
				// Looks only at static definitions, so a non-static variable with the same name
				// does not hide the result here.
				if ( staticVariableDefinitions.TryGetValue( variableName, out var variableDefinition ) )
				{
					return variableDefinition;
				}

				return null;
			}
			catch ( Exception exception )
			{
				ExceptionLogger.LogException( exception, "getting static variable [{0}]", variableName );
				throw;
			}
		}

		/// <summary>
		/// Defines a variable of the specified name and ITypeDefinition.
		/// </summary>
		/// <param name="name">The name of the variable.</param>
		/// <param name="typeDefinition">The type definition of the variable.</param>
		/// <param name="variableType">The type of the variable.</param>
		/// <param name="classification">The classification of the variable.</param>
		public void DefineVariable( string name, ITypeDefinition typeDefinition, VariableType variableType, VariableClassificationType classification )
		{
			try
			{
				Guard.EmptyArgument( name, nameof( name ) );
				Guard.NullArgument( typeDefinition );
				Guard.State( IsImmutable, "Cannot modify an immutable variable collection." );

				// The last constructor argument is passed as null here.
				AddVariableDefinition( new VariableDefinition( name, typeDefinition, variableType, classification, null ) );
			}
			catch ( Exception exception )
			{
				ExceptionLogger.LogException( exception, "defining [{0}] variable [{1}] of type [{2}] with classification [{3}]", variableType, name, typeDefinition, classification );
				throw;
			}
		}

		/// <summary>
		/// Undefines variables that match the specified criteria.
		/// 
		/// This method can be used to remove imported variables from the local scope.
		/// </summary>
		/// <param name="predicate">The predicate defining the criteria that must be matched in order to undefine a variable.</param>
		public void UndefineVariables( Predicate<IVariableDefinition> predicate )
		{
			try
			{
				// Matching keys are copied with ToList before removing, so the dictionary is not
				// changed while it is being enumerated.
				foreach ( var variableName in variableDefinitions
					.Where( pair => predicate( pair.Value ) )
					.Select( pair => pair.Key )
					.ToList() )
				{
					// A guard failure stops the loop partway through. Variables removed before it
					// stay removed, and static ones are not touched.
					Guard.State( !variableDefinitions[ variableName ].CanAlter, "Cannot alter variable." );
					variableDefinitions.Remove( variableName );
				}

				foreach ( var variableName in staticVariableDefinitions
					.Where( pair => predicate( pair.Value ) )
					.Select( pair => pair.Key )
					.ToList() )
				{
					Guard.State( !staticVariableDefinitions[ variableName ].CanAlter, "Cannot alter variable." );
					staticVariableDefinitions.Remove( variableName );
				}
			}
			catch ( Exception exception )
			{
				ExceptionLogger.LogException( exception, "undefining variables matching the specified criteria" );
				throw;
			}
		}

		/// <summary>
		/// Defines a member variable of the specified name and ITypeDefinition.
		/// </summary>
		/// <param name="name">The name of the member variable.</param>
		/// <param name="memberOwner">The type definition of the member owner.</param>
		/// <param name="typeDefinition">The type definition of the member variable.</param>
		public IVariableDefinitionCollection DefineMemberVariable( string name, ITypeDefinition memberOwner, ITypeDefinition typeDefinition )
		{
			try
			{
				return DefineMemberVariable( name, memberOwner, typeDefinition, VariableClassificationType.None );
			}
			catch ( Exception exception )
			{
				ExceptionLogger.LogException( exception, "defining member variable [{0}] of type [{1}]", name, typeDefinition );
				throw;
			}
		}

		/// <summary>
		/// Defines a member variable of the specified name and ITypeDefinition.
		/// </summary>
		/// <param name="name">The name of the member variable.</param>
		/// <param name="memberOwner">The type definition of the member owner.</param>
		/// <param name="typeDefinition">The type definition of the member variable.</param>
		/// <param name="classification">The classification of the variable.</param>
		public IVariableDefinitionCollection DefineMemberVariable( string name, ITypeDefinition memberOwner, ITypeDefinition typeDefinition, VariableClassificationType classification )
		{
			try
			{
				Guard.EmptyArgument( name, nameof( name ) );
				Guard.NullArgument( memberOwner );
				Guard.NullArgument( typeDefinition );
				Guard.State( IsImmutable, "Cannot modify an immutable variable collection." );

				// Member variables are added like any other definition, so their IsStatic value
				// decides which dictionary they land in.
				return AddVariableDefinition( new TypeMemberDefinition( name, memberOwner, typeDefinition, classification ) );
			}
			catch ( Exception exception )
			{
				ExceptionLogger.LogException( exception, "defining member variable [{0}] of type [{1}] with classification [{2}]", name, typeDefinition, classification );
				throw;
			}
		}

		/// <summary>
		/// Raises the CollectionChanged event.
		/// </summary>
		/// <param name="eventArgs">A NotifyCollectionChangedEventArgs describing the change to the collection.</param>
		protected void OnCollectionChanged( NotifyCollectionChangedEventArgs eventArgs )
		{
			// The null-conditional call makes raising the event a no-op when there are no
			// subscribers.
			CollectionChanged?.Invoke( this, eventArgs );
		}

		#region Member Variables

		private bool isImmutable;
		private IVariableDefinitionCollectionSearcher searcher;
		private OrderedDictionary<string, IVariableDefinition> staticVariableDefinitions;
		private OrderedDictionary<string, IVariableDefinition> variableDefinitions;
		private bool isClone;

		#endregion
	}
}
