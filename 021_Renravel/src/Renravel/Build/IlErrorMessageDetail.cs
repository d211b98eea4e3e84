/*
 * Builds error display data for errors reported in intermediate-language files, finding the model
 * definition from the file name or, for entity files, from the file's contents.
 * BuildErrorMessageDetail takes the last underscore-separated part of the file name. An identifier
 * parsed as GuidIdentifier is looked up directly, while the value Entity triggers a backward scan
 * of the file up to the error line. A found model then supplies the subcategory, label and
 * library; without one, only .lil files get values.
 */
using System.IO;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Microsoft.Build.Framework;
using System;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.View;

namespace Renravel.Build
{
    public class IlErrorMessageDetail
    {
        public string Library { get; set; }
        public string ComponentDisplay { get; set; }
        public string SubCategory { get; set; }
        public string FilePath { get; set; }
        public IModelDefinition AssociatedModelDefinition { get; set; }

        public IlErrorMessageDetail()
        {
            ComponentDisplay = string.Empty;
            // SubCategory is not initialised, so it stays null when no model is found and the file
            // is not .lil.
            Library = string.Empty;
        }

        public static IlErrorMessageDetail BuildErrorMessageDetail(BuildErrorEventArgs buildErrorEventArgs)
        {
            var result = new IlErrorMessageDetail { FilePath = buildErrorEventArgs.File };
            var fileExtension = Path.GetExtension(result.FilePath);
            result.AssociatedModelDefinition = GetModelDefinition(result.FilePath, buildErrorEventArgs.LineNumber);
            if(result.AssociatedModelDefinition != null)
            {
                result.SubCategory = GetSubCategory(result, fileExtension);
                result.ComponentDisplay = GetComponentDisplay(result);
                result.Library = GetLibrary(result);
            }
            else
            {
                if (fileExtension == ".lil")
                {
                    result.SubCategory = "Language";
                    result.ComponentDisplay = 
                        Path.GetFileNameWithoutExtension(result.FilePath).Split('_').Last();
                    result.Library = ProjectDefinition.Current.Name;
                }
            }

            return result;
        }

        public static IModelDefinition GetModelDefinition(string filePath, int lineNumber)
        {
            // Example: Sales_Entity.il loses its extension and yields "Entity" as the part to
            // parse.
            var identifier = Identifier.Parse(Path.GetFileNameWithoutExtension(filePath).Split('_').Last());
            if (identifier is GuidIdentifier)
            {
                return ModelDefinitionServicesUtil.FindModelById(identifier);
            }

            if (identifier.Value == "Entity")
            {
                return GetEntityModelDefinition(filePath, lineNumber);
            }
            return null;
        }

        public static IModelDefinition GetEntityModelDefinition(string filePath, int lineNumber)
        {
            // A line number below one is clamped so at least the first line is read.
            if (lineNumber < 1)
            {
                lineNumber = 1;
            }

            // Reads the lines up to the error line: with lineNumber 5, indices 0 to 4 are read and
            // scanned from the last one back, so the nearest Entity line at or above the error
            // wins. Example: "Entity Sales.Model.Customer" yields Customer.
            var fileLines = ReadFirstLinesFromFile(filePath, lineNumber - 1);
            var entityName = string.Empty;
            for (var i = fileLines.Length - 1; i >= 0; i--)
            {
                var line = fileLines[i];
                if (line != null && line.StartsWith("Entity"))
                {
                    var splitLine = line.Split(' ');
                    var entityTypeFragments = splitLine[splitLine.Length - 1].Split('.');
                    entityName = entityTypeFragments[entityTypeFragments.Length - 1];
                    break;
                }
            }

            // The library is the name of the folder two levels above the file, cut at its first
            // dot: C:\out\Sales.Model\Il\x.il gives Sales.
            var directoryName = Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(filePath)));
            if (directoryName.Contains('.'))
            {
                var fragments = directoryName.Split('.');
                directoryName = fragments[0];
            }

            // If no Entity line was found, the name is empty; the first entity with that name in
            // that library is returned, or null.
            return EntityDefinitionService.Current.FindAllByName(entityName).FirstOrDefault(entityDefinition =>
                entityDefinition.LibraryDefinition.Name == directoryName);
        }

        private static string[] ReadFirstLinesFromFile(string path, int n)
        {
            // Reads lines 0 through n inclusive; past end of file ReadLine yields null, which the
            // caller skips.
            var lines = new string[n + 1];
            using (var reader = new StreamReader(path))
            {
                for (var i = 0; i <= n; i++)
                    lines[i] = reader.ReadLine();
            }
            return lines;
        }

        public static string GetSubCategory(IlErrorMessageDetail ilErrorMessageDetail, string fileExtension)
        {
            // Process models use the first comma-separated part of their classification's string
            // form plus Behavior. View models in .dil files become Theme. Other model types whose
            // name contains ServiceProcess become WebServiceMethod.
            var subCategory =
                Convert.ToString(ilErrorMessageDetail.AssociatedModelDefinition.ModelType);
            switch (subCategory)
            {
                case "Process":
                    subCategory =
                        Convert.ToString(
                            ((ProcessDefinition) ilErrorMessageDetail.AssociatedModelDefinition)
                            .Classification)
                        .Split(',')
                        .FirstOrDefault() + "Behavior";
                    break;
                case "View":
                    if (fileExtension == ".dil")
                    {
                        subCategory = "Theme";
                    }
                    break;
                default:
                    if (subCategory.Contains("ServiceProcess"))
                    {
                        subCategory = "WebServiceMethod";
                    }
                    break;
            }

            // DataTransfer is renamed before AddSpaceBeforeUppercase runs, so the renamed text is
            // what gets spaced.
            return StringUtil.AddSpaceBeforeUppercase(subCategory.Replace("DataTransfer", "DataContract"));
        }

        public static string GetComponentDisplay(IlErrorMessageDetail ilErrorMessageDetail)
        {
            if (ilErrorMessageDetail.AssociatedModelDefinition is ProcessDefinition)
            {
                var processDefinition = (ProcessDefinition)ilErrorMessageDetail.AssociatedModelDefinition;
                // Processes are shown as "name - owner", using the owner's DisplayName when it is
                // a view and its Name otherwise.
                return string.Format("{0} - {1}", processDefinition.Name,
                    processDefinition.Owner is IViewDefinition ? ((IViewDefinition) processDefinition.Owner).DisplayName : processDefinition.Owner.Name);
            }
            return ilErrorMessageDetail.AssociatedModelDefinition.DisplayName;
        }

        public static string GetLibrary(IlErrorMessageDetail ilErrorMessageDetail)
        {
            return ilErrorMessageDetail.AssociatedModelDefinition.LibraryDefinition.Name;
        }
    }
}
