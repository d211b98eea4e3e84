/*
 * Narrows the implementation build context for test builds. Locales, theme resources, view
 * elements, view element packs and views are all excluded, and every other decision is inherited,
 * including the cached entity and process checks.
 */
using System;
using Renravel.Common;
using MiriRa.Common;
using MiriRa.Localization;
using MiriRa.Project;
using MiriRa.Translation;
using MiriRa.View;

namespace MiriRa.BoundedContext
{
	public class ImplementationProjectTestBuildContext : ImplementationProjectBuildContext
	{
		public ImplementationProjectTestBuildContext(IProjectDefinition projectDefinition)
			: base(projectDefinition)
		{
		}

		public override bool CanInclude(ILocaleDefinition localeDefinition)
		{
			try
			{
				return false;
			}
			catch (Exception ex) when (ex.LogException("determining if the locale definition [{0}] exists in the context [{1}]", localeDefinition, GetType().Name))
			{
				throw;
			}
		}

		public override bool CanInclude(ThemeResource themeResource)
		{
			try
			{
				return false;
			}
			catch (Exception ex) when (ex.LogException("determining if the theme resource [{0}] exists in the context [{1}]", themeResource, GetType().Name))
			{
				throw;
			}
		}

		public override bool CanInclude(IViewElementDefinition viewElementDefinition)
		{
			try
			{
				return false;
			}
			catch (Exception ex)
				when (ex.LogException($"determining if the view element [{viewElementDefinition}] exists in the context [{GetType().Name}]"))
			{
				throw;
			}
		}

		/// <summary>
		/// The base EvaulateViewElementPackProcess calls this virtual check in both of its
		/// branches, so in this context a process owned by a view element pack comes out false once
		/// the lookup returns, and that false is cached.
		/// </summary>
		public override bool CanInclude(IViewElementPackDefinition viewElementPackDefinition)
		{
			try
			{
				return false;
			}
			catch (Exception ex) when (ex.LogException("determining if element pack [{0}] exists in context [{1}]", viewElementPackDefinition, GetType().Name))
			{
				throw;
			}
		}

		public override bool CanInclude(IViewDefinition viewDefinition)
		{
			try
			{
				return false;
			}
			catch (Exception ex)
				when (ex.LogException($"determining if the view [{viewDefinition}] exists in the context [{GetType().Name}]"))
			{
				throw;
			}
		}
	}
}
