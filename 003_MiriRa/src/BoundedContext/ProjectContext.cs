/*
 * Base for contexts bound to one project; it keeps that project definition for subclasses and
 * picks the concrete subclass from the project's type. Equality and hashing combine the base
 * Context's result with the project definition, and runtime types must match exactly.
 */
using Renravel.Common;
using MiriRa.Common;
using MiriRa.Project;
using System.Runtime.CompilerServices;
using Renravel.Dal.Interface.DataCarrier.Project;
using System.Collections.Concurrent;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using Renravel.Common.Identifiers;
using System;
using Renravel.Common.Utility;
using MiriRa.Change;
using MiriRa.DataTransfer;
using MiriRa.Localization;
using MiriRa.Process;
using MiriRa.QueryService;
using MiriRa.View;
using MiriRa.WebService;
using MiriRa.ExternalService;

namespace MiriRa.BoundedContext
{
	public abstract class ProjectContext : Context
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ProjectContext(IProjectDefinition projectDefinition)
		{
			ProjectDefinition = projectDefinition;
		}

		protected IProjectDefinition ProjectDefinition { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ProjectContext Create(IProjectDefinition projectDefinition)
		{
			try
			{
				// Implementation projects get an ImplementationProjectContext, and every other
				// project type falls through to LibraryProjectContext. A null project throws when
				// ProjectType is read, and that exception is logged and rethrown.
				if (projectDefinition.ProjectType == ProjectType.Implementation) { return new ImplementationProjectContext(projectDefinition); }
				return new LibraryProjectContext(projectDefinition);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "creating project context for project [{0}]", projectDefinition);
				throw;
			}
		}

		#region " Equality "

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Equals(object other)
		{
			if (other == null) { return false; }
			if (ReferenceEquals(this, other)) { return true; }
			// The exact type check keeps an implementation context and a library context for the
			// same project unequal.
			if (other.GetType() != GetType()) { return false; }
			return Equals((ProjectContext)other);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override int GetHashCode()
		{
			unchecked
			{
				return (base.GetHashCode() * 397) ^ (ProjectDefinition != null ? ProjectDefinition.GetHashCode() : 0);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected bool Equals(ProjectContext other)
		{
			return base.Equals(other) && Equals(ProjectDefinition, other.ProjectDefinition);
		}

		#endregion
	}	
}
