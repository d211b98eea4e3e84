/*
 * Defines the built-in ValidationResult type, which cannot be initialized and has one fixed
 * identifier shared by every instance. Its namespace is recomputed from the current project on
 * every read.
 */
using Renravel.Common;
using System;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Common;
using MiriRa.Project;

namespace MiriRa.TypeDefinition
{
	public class ValidationResultTypeDefinition : ComplexTypeDefinition
	{
		public ValidationResultTypeDefinition()
			: base("ValidationResult", NamespaceInfo.Global, _validationResultTypeId)
		{
		}

		private static readonly Identifier _validationResultTypeId;

		/// <summary>
		/// The static constructor runs before the first instance constructor, so the id passed to
		/// the base constructor is already set.
		/// </summary>
		static ValidationResultTypeDefinition()
		{
			_validationResultTypeId = new GuidIdentifier(Guid.Parse("d52661f3-a152-455c-9fe6-bbd8898b24be"));
		}

		#region Properties

		public override Identifier Id
		{
			get
			{
				return _validationResultTypeId;
			}
		}

		public override NamespaceInfo Namespace
		{
			get
			{
				// In an ApplicationLogic project the type sits in an internal namespace named
				// after the project. Otherwise, including when no project is current, it is
				// global.
				return ProjectDefinition.Current != null && ProjectDefinition.Current.ProjectType == ProjectType.ApplicationLogic ? new NamespaceInfo(ProjectDefinition.Current.Name, ModelType.Internal) : NamespaceInfo.Global;
			}
		}

		public override TypeDefinitionClassification Classification
		{
			get { return TypeDefinitionClassification.BuiltIn | TypeDefinitionClassification.NotTracked | TypeDefinitionClassification.SupportsUiListConversion; }
		}

		public override TypeInitializationMode TypeInitializationMode
		{
			get { return TypeInitializationMode.NotInitializable; }
		}
		#endregion
	}
}
