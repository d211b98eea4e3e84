/*
 * Value converter that maps a component definition to an application resource. The resource key is
 * the prefix, then a name taken from the component, then the suffix. A type definition wrapping a
 * model definition is unwrapped to that model, and built-in types get a fixed name. A model
 * definition is named by its ModelType, except enumeration entities, which get a fixed name.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using MiriRa.Common;
using MiriRa.Enumeration;
using MiriRa.TypeDefinition;

namespace Renravel.UI.Common.Converters
{
	public class ComponentToImageResourceConverter : IValueConverter
	{
		public string ResourceSuffix { get; set; }
		public string ResourcePrefix { get; set; }

		public System.Object Convert(System.Object value, System.Type targetType, System.Object parameter, CultureInfo culture)
		{
			string imageResourceName = null;

			if (value is IComponentDefinition component)
			{
				IModelDefinition modelDefinition = component as IModelDefinition;

				// Unwrap model definitions that are actually type definition representations of built-in
				// types or service contracts.

				if (component is ITypeDefinition typeDefinition)
				{
					// A type definition whose inner type carries a model definition is replaced by
					// that model, so the model's own type drives the key.
					if ((typeDefinition.InnerTypeDefinition != null) && (typeDefinition.InnerTypeDefinition.ModelDefinition != null))
					{
						modelDefinition = typeDefinition.InnerTypeDefinition.ModelDefinition;
					}

					else if (typeDefinition.Classification.HasFlag(TypeDefinitionClassification.BuiltIn))
					{
						imageResourceName = "BuiltInType";
					}
				}

				if (modelDefinition == null)
				{
					modelDefinition = component as IModelDefinition;
				}

				// A model definition's name replaces any earlier one, so a built-in type that is
				// also a model definition still gets its ModelType name; an enumeration entity
				// definition ends up keyed as Enumeration.
				if (modelDefinition != null)
				{
					imageResourceName = System.Convert.ToString(modelDefinition.ModelType);

					if (modelDefinition is IEnumerationEntityDefinition)
					{
						imageResourceName = "Enumeration";
					}
				}
			}

			// Only a name that passes IsNotEmpty is looked up; otherwise, for example with a value
			// that is not a component, the converter returns null.
			if (imageResourceName.IsNotEmpty())
			{
				// A null prefix or suffix counts as empty: prefix "Icon_", name "Enumeration" and
				// no suffix give the key "Icon_Enumeration".
				string resourceName = $"{ResourcePrefix ?? string.Empty}{imageResourceName}{ResourceSuffix ?? string.Empty}";

				// FindResource throws when the key is not found, so every name produced here needs
				// a matching application resource.
				return Application.Current.FindResource(resourceName);
			}

			return null;
		}

		public System.Object ConvertBack(System.Object value, System.Type targetType, System.Object parameter, CultureInfo culture) { throw new System.NotImplementedException(); }
	}
}
