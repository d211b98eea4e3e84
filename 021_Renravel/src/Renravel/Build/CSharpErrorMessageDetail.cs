/*
 * Turns the file path of a C# compiler error in generated code into display data: a library name,
 * a subcategory, a component label and, where one is found, the model definition the file belongs
 * to. BuildErrorMessageDetail splits the path after the CSharp folder into segments and dispatches
 * on the second one. Helper mappers fill SubCategory and AssociatedModelDefinition on the shared
 * result object and return the component label. A method name taken from the file name is then
 * appended to that label after " > ".
 */
using Renravel.Common;
using MiriRa.Common;
using MiriRa.Process;
using MiriRa.Project;
using Microsoft.Build.Framework;
using System;
using System.IO;
using System.Linq;

namespace Renravel.Build
{
    public partial class CSharpErrorMessageDetail
    {
        public string Library { get; set; }
        public string ComponentDisplay { get; set; }
        public string SubCategory { get; set; }
        public IModelDefinition AssociatedModelDefinition { get; set; }

        /// <summary>
        /// Strings start empty rather than null; AssociatedModelDefinition stays null unless a
        /// lookup sets it.
        /// </summary>
        public CSharpErrorMessageDetail()
        {
            ComponentDisplay = string.Empty;
            Library = string.Empty;
            SubCategory = string.Empty;
        }

        /// <summary>
        /// Each call builds a new result, and every branch assigns Library and componentDisplay
        /// before the final label is composed.
        /// </summary>
        public static CSharpErrorMessageDetail BuildErrorMessageDetail(BuildErrorEventArgs buildErrorEventArgs)
        {
            string componentDisplay;
            string methodName = string.Empty;
            CSharpErrorMessageDetail result = new CSharpErrorMessageDetail();

            // Skips "CSharp" and the one character after it, then splits the rest on backslashes.
            // Segment 0 is never read; partOne to partSix take segments 1 to 6 and are empty when
            // the path is shorter. Example: ...\CSharp\Gen\Sales\Process\Order\OrderProcess.cs
            // gives partOne Sales, partTwo Process, partThree Order and partFour OrderProcess.cs.
            string[] parts = buildErrorEventArgs
                .File.Substring(buildErrorEventArgs.File.IndexOf("CSharp") + 7)
                .Split('\\');
            string partOne = (parts.Length >= 2) ? parts[1] : string.Empty;
            string partTwo = (parts.Length >= 3) ? parts[2] : string.Empty;
            string partThree = (parts.Length >= 4) ? parts[3] : string.Empty;
            string partFour = (parts.Length >= 5) ? parts[4] : string.Empty;
            string partFive = (parts.Length >= 6) ? parts[5] : string.Empty;
            string partSix = (parts.Length >= 7) ? parts[6] : string.Empty;

            // Controller files, and paths with no separator after the skipped prefix, take the
            // library from the project file name and the Web subcategory. In the second case
            // partOne is empty, so the label is empty.
            if (partOne == "Controllers")
            {
                result.Library = Path.GetFileNameWithoutExtension(buildErrorEventArgs.ProjectFile);
                result.SubCategory = "Web";
                componentDisplay = partTwo;
            }
            else if (parts.Length <= 1)
            {
                result.Library = Path.GetFileNameWithoutExtension(buildErrorEventArgs.ProjectFile);
                result.SubCategory = "Web";
                componentDisplay = partOne;
            }
            else
            {
                // From here on, the first segment is the library and the second one selects the
                // kind of generated file.
                result.Library = partOne;
                switch (partTwo)
                {
                    // Under a Process folder, a .cs file in the fifth segment counts as a method
                    // and its name drops ".cs". Otherwise the file sits one level deeper and its
                    // name drops the last ten characters, the length of "Process.cs". Outside a
                    // Process folder, the fifth segment is labelled Data Contract.
                    case "ExternalProcessReference":
                        if (partFour == "Process")
                        {
                            result.SubCategory = partFive.EndsWith(".cs")
                                ? "External Method"
                                : "Data Contract Behavior";
                            methodName = partFive.EndsWith(".cs")
                                ? partFive.Remove(partFive.Length - 3)
                                : partSix.Remove(partSix.Length - 10);
                        }
                        else
                        {
                            result.SubCategory = "Data Contract";
                            methodName = partFive.Remove(partFive.Length - 3);
                        }
                        componentDisplay = MapExternalProcessReference(result, partThree, partFour,
                            partFive, methodName);
                        break;
                    case "Model":
                        componentDisplay = MapModel(result, partThree);
                        break;
                    case "Repository":
                        componentDisplay = MapRepository(result, partThree, partFour);
                        break;
                    // With the example path above, this branch gives subcategory Behavior and
                    // component Order, and OrderProcess.cs minus "Process.cs" gives method Order,
                    // so the label becomes "Order > Order".
                    case "Process":
                        result.SubCategory = "Behavior";
                        componentDisplay = partThree;
                        methodName = partFour.EndsWith("Process.cs")
                            ? partFour.Remove(partFour.Length - 10)
                            : partFour;
                        break;
                    // Uses the same segment rules as the external process case; partTwo is passed
                    // on so that MapServiceReference picks the lookup matching this reference
                    // kind.
                    case "RestServiceReference":
                        if (partFour == "Process")
                        {
                            result.SubCategory = partFive.EndsWith(".cs")
                                ? "Rest Service Method"
                                : "Data Contract Behavior";
                            methodName = partFive.EndsWith(".cs")
                                ? partFive.Remove(partFive.Length - 3)
                                : partSix.Remove(partSix.Length - 10);
                        }
                        else
                        {
                            result.SubCategory = "Data Contract";
                            methodName = partFive.Remove(partFive.Length - 3);
                        }
                        componentDisplay = MapServiceReference(result, partTwo, partThree,
                            partFour, partFive, methodName);
                        break;
                    case "SoapServiceReference":
                        if (partFour == "Process")
                        {
                            result.SubCategory = partFive.EndsWith(".cs")
                                ? "Soap Service Method"
                                : "Data Contract Behavior";
                            methodName = partFive.EndsWith(".cs")
                                ? partFive.Remove(partFive.Length - 3)
                                : partSix.Remove(partSix.Length - 10);
                        }
                        else
                        {
                            result.SubCategory = "Data Contract";
                            methodName = partFive.Remove(partFive.Length - 3);
                        }
                        componentDisplay = MapServiceReference(result, partTwo, partThree,
                            partFour, partFive, methodName);
                        break;
                    // Same as the REST and SOAP branches, differing only in the Grpc Service
                    // Method label.
                    case "GrpcServiceReference":
                        if (partFour == "Process")
                        {
                            result.SubCategory = partFive.EndsWith(".cs")
                                ? "Grpc Service Method"
                                : "Data Contract Behavior";
                            methodName = partFive.EndsWith(".cs")
                                ? partFive.Remove(partFive.Length - 3)
                                : partSix.Remove(partSix.Length - 10);
                        }
                        else
                        {
                            result.SubCategory = "Data Contract";
                            methodName = partFive.Remove(partFive.Length - 3);
                        }
                        componentDisplay = MapServiceReference(result, partTwo, partThree,
                            partFour, partFive, methodName);
                        break;
                    // The fourth and fifth segments are passed in swapped order, so inside MapView
                    // the parameter named partFour holds partFive and the one named partFive holds
                    // partFour. methodName comes back through the out parameter.
                    case "View":
                        componentDisplay = MapView(result, partThree, partFive,
                            partFour, partSix, out methodName);
                        break;
                    // Unknown kinds use the folder name itself as the subcategory and the third
                    // segment as the component.
                    default:
                        result.SubCategory = partTwo;
                        componentDisplay = partThree;
                        break;
                }
            }

            result.ComponentDisplay = componentDisplay;
            // Branches that find no method leave methodName empty, so the label is just the
            // component.
            if (methodName != string.Empty)
            {
                result.ComponentDisplay = result.ComponentDisplay + " > " + methodName;
            }

            return result;
        }

        /// <summary>
        /// Both entity layouts get the Entity subcategory. Files under an EFConfiguration folder
        /// pass the fourth segment with "Map", others pass the third segment with "Repository".
        /// Whatever GetEntityModelDefinition returns becomes the component label.
        /// </summary>
        private static string MapRepository(CSharpErrorMessageDetail result, string partThree,
           string partFour)
        {
            string componentDisplay;
            result.SubCategory = "Entity";
            if (partThree == "EFConfiguration")
            {
                componentDisplay = GetEntityModelDefinition(result, partFour, "Map");
            }
            else
            {
                componentDisplay = GetEntityModelDefinition(result, partThree, "Repository");
            }
            return componentDisplay;
        }

        /// <summary>
        /// The label is always the third segment; only the model lookup depends on the folders.
        /// DataTransfer folders look up a model by method name within the library. Under Process
        /// folders, Data Contract Behavior goes to the process lookup, and methods go to the lookup
        /// matching referenceType, with the gRPC lookup taken for any reference type other than
        /// REST or SOAP.
        /// </summary>
        private static string MapServiceReference(CSharpErrorMessageDetail result, string referenceType,
            string partThree, string partFour, string partFive, string methodName)
        {
            if (partFour == "DataTransfer")
            {
                result.AssociatedModelDefinition = GetAssociatedModelDefinition(methodName, result.Library);
            }
            else if (partFour == "Process")
            {
                if (result.SubCategory == "Data Contract Behavior")
                {
                    GetAssociatedProcessDefinition(result, methodName);
                }
                else if (referenceType == "RestServiceReference")
                {
                    GetAssociatedRestServiceDefinition(result, methodName);
                }
                else if (referenceType == "SoapServiceReference")
                {
                    GetAssociatedSoapServiceDefinition(result, methodName);
                }
                else
                {
                    GetAssociatedGrpcServiceDefinition(result, methodName);
                }
            }

            return partThree;
        }

        /// <summary>
        /// Works like MapServiceReference, with two differences. A Data Contract Behavior is
        /// labelled with the fifth segment, the folder above the behavior file. Methods are
        /// resolved through GetAssociatedDataTransferDefinition.
        /// </summary>
        private static string MapExternalProcessReference(CSharpErrorMessageDetail result, string partThree,
            string partFour, string partFive, string methodName)
        {
            string componentDisplay = partThree;
            if (partFour == "DataTransfer")
            {
                result.AssociatedModelDefinition = GetAssociatedModelDefinition(methodName, result.Library);
            }
            else if (partFour == "Process")
            {
                if (result.SubCategory == "Data Contract Behavior")
                {
                    componentDisplay = partFive;
                    GetAssociatedProcessDefinition(result, methodName);
                }
                else
                {
                    GetAssociatedDataTransferDefinition(result, methodName);
                }
            }

            return componentDisplay;
        }

        /// <summary>
        /// Tests four layouts in order, using the parameters as received. Example: partThree
        /// Element, partFour Button, partFive Process, partSix ClickProcess.cs in the caller arrive
        /// here as partThree Element, partFour Process, partFive Button and partSix
        /// ClickProcess.cs. This gives subcategory View Element Behavior, component Button and
        /// method Click.
        /// </summary>
        private static string MapView(CSharpErrorMessageDetail result, string partThree, string partFour,
            string partFive, string partSix, out string methodName)
        {
            result.SubCategory = "View";
            methodName = string.Empty;
            string componentDisplay;

            if (partThree == "Element")
            {
                if (partFour == "Process")
                {
                    result.SubCategory += " Element Behavior";
                    componentDisplay = partFive;
                    methodName = partSix.EndsWith("Process.cs")
                        ? partSix.Remove(partSix.Length  - 10) : partSix;
                }
                else
                {
                    result.SubCategory += " Element";
                    componentDisplay = partFive;
                }
            }
            else if (partFive == "Process")
            {
                // Reached only when partThree is not Element, so element layouts never fall into
                // the later Process tests.
                result.SubCategory += " Behavior";
                componentDisplay = partThree;
                methodName = partFour.EndsWith("Process.cs")
                    ? partFour.Remove(partFour.Length - 10) : partFour;
            }
            else if (partThree == "Process")
            {
                result.SubCategory += " Behavior";
                // When partSix ends in Process.cs, the two folders are joined as partFive.partFour
                // and the method comes from partSix; otherwise partFour is treated as the file.
                if (partSix.EndsWith("Process.cs"))
                {
                    componentDisplay = partFive + "." + partFour;
                    methodName = partSix.Remove(partSix.Length - 10);
                }
                else
                {
                    componentDisplay = partFive;
                    methodName = partFour.EndsWith("Process.cs")
                        ? partFour.Remove(partFour.Length - 10) : partFour;
                }
            }
            else if (partFour == "Process")
            {
                result.SubCategory += " Behavior";
                componentDisplay = partThree + "." + partFive;
                methodName = partSix.EndsWith("Process.cs")
                        ? partSix.Remove(partSix.Length - 10) : partSix;
            }
            else
            {
                // Without a Process folder, the label is the view name, extended with partFive
                // when partFour is non-empty.
                componentDisplay = partThree;
                if (partFour.Length > 0)
                {
                    componentDisplay = componentDisplay + "." + partFive;
                }
            }
            return componentDisplay;
        }

        /// <summary>
        /// The as cast yields null when the found model is not a ProcessDefinition.
        /// </summary>
        private static void GetAssociatedProcessDefinition(CSharpErrorMessageDetail result, string processName)
        {
            var modelDefinition = GetModelDefinition(processName, result.Library, ModelType.ServiceProcess);
            result.AssociatedModelDefinition = modelDefinition as ProcessDefinition;
        }

        /// <summary>
        /// foundModel is captured by the callback, so the method returns whatever the callback last
        /// assigned, or null if it never ran. Within one service, the first model named modelName
        /// whose library name equals libraryName wins.
        /// </summary>
        private static IModelDefinition GetModelDefinition(string modelName, string libraryName, ModelType modelType)
        {
            IModelDefinition foundModel = null;
            ModelDefinitionServicesUtil.ForModelType(modelType, modelDefinitionService =>
            {
                foundModel = modelDefinitionService.FindAllByName(modelName)
                    .FirstOrDefault(model => model.LibraryDefinition.Name == libraryName);
            });
            return foundModel;
        }
    }
}
