/*
 * Converts an EntityDefinitionProperty into a bool for WPF bindings. The result is true when the
 * property is a local implementation, unless, in a fully connected project, the entity for its
 * type was merged from the entity for its source property's type.
 */
using Renravel.Common.Identifiers;
using MiriRa.Entity;
using MiriRa.Project;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Renravel.UI.Common.UserControls
{
	public class IsLocalImplementationConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			EntityDefinitionProperty property = value as EntityDefinitionProperty;
			if (property != null && property.IsLocalImplementation)
			{
				if (ProjectDefinition.Current.ProjectType == Dal.Interface.DataCarrier.Project.ProjectType.FullyConnected)
				{
					EntityDefinitionProperty sourceProperty = property.SourceProperty;
					if (sourceProperty != null && sourceProperty.PropertyTypeId != property.PropertyTypeId)
					{
						var sourceProppertyEntity = EntityDefinitionService.Current.FindById(Identifier.ExtractPrimaryIdentifier(sourceProperty.PropertyTypeId));
						var anyEntity = EntityDefinitionService.Current.FindById(Identifier.ExtractPrimaryIdentifier(property.PropertyTypeId)) as IExtendedEntityDefinition;
						// Entities are looked up by the primary part of each type identifier. A
						// missing entity, or a merge origin with a different name, yields true.
						if (sourceProppertyEntity != null && anyEntity != null && anyEntity.MergedFrom.Name == sourceProppertyEntity.Name)
						{
							return false;
						}
						return true;
					}
				}
				return true;
			}

			// Values that are not properties, and properties that are not local implementations,
			// yield false.
			return false;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
