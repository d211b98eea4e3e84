/*
 * Builds the model definition record for a process model file by parsing its XML and taking the id
 * and a display name from the ProcessDefinition root element. The name comes from ProcessName for
 * an ordinary process, or from LastKnownName for a patch, which is an element carrying
 * BaseProcessId. When ForwardProcessId is set, the name comes from the forwarded process's own
 * file instead, with the CorrectionType appended. The forwarded file is looked for beside the
 * current file, first as named and then with a .deleted suffix. Any failure is logged with the
 * file name and rethrown.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace Renravel.Dal
{
    [UsedImplicitly]
    public class ProcessDefinitionDao : ModelDefinitionDao, IProcessDefinitionDao
    {
        private readonly IFileSystemAccessService m_FileSystemAccessService;

        public ProcessDefinitionDao(
            IModelFileSystemDao processFileSystemDao,
            IFileSystemAccessService fileSystemAccessService) :
            base(processFileSystemDao)
        {
            m_FileSystemAccessService = fileSystemAccessService;
        }

        protected override ModelDefinitionDco CreateModelDefinitionDco(
            FileDetailDco fileDetailDco,
            ProjectDco projectDco,
            LibraryDco libraryDco)
        {
            try
            {
                // Files lacking the process extension yield null, using the same case-insensitive
                // comparison as the entity DAO.
                if (!fileDetailDco.OriginalName.EndsWith(Settings.ProcessModelFileExtension, StringComparison.CurrentCultureIgnoreCase))
                {
                    return null;
                }

                // Stays null when a forwarded file cannot be found, so the record then carries a
                // null name.
                string processName = null;
                XDocument xDocument = XDocument.Parse(m_FileSystemAccessService.ReadAllText(fileDetailDco.Name));
                XElement processDefinitionElement = xDocument.RequiredElement("ProcessDefinition");
                Identifier processId = Identifier.Parse(processDefinitionElement.RequiredAttribute("ProcessId"));
                string forwardProcessId = processDefinitionElement.OptionalAttribute("ForwardProcessId");
                // isPatch is consulted only when there is no forward id; a forwarded name ignores
                // it.
                bool isPatch = processDefinitionElement.Attribute("BaseProcessId") != null;
                if (forwardProcessId == null)
                {
                    string processNameAttribute = isPatch ? "LastKnownName" : "ProcessName";
                    processName = processDefinitionElement.RequiredAttribute(processNameAttribute);
                }
                else
                {
                    XDocument forwardXDocument = GetForwardAttributeProcessDefinition(fileDetailDco, forwardProcessId);
                    if (forwardXDocument != null)
                    {
                        XElement forwardProcessDefinitionElement = forwardXDocument.RequiredElement("ProcessDefinition");
                        string forwardedProcessName = forwardProcessDefinitionElement.RequiredAttribute("ProcessName");
                        string correctionType = processDefinitionElement.RequiredAttribute("CorrectionType");
                        // Example: a forwarded name "Orders" with correction type "Reversal" gives
                        // "Orders (Reversal)".
                        processName = $"{forwardedProcessName} ({correctionType})";
                    }
                }

                // Processes carry no namespace extension, so null is passed in that slot.
                return new ModelDefinitionDco(
                    ModelType.Process,
                    processId,
                    processName,
                    null,
                    projectDco,
                    libraryDco,
                    xDocument);
            }
            catch (Exception exception)
            {
                string arg = ExceptionLogger.Try(() => fileDetailDco.Name);
                ExceptionLogger.LogException(exception, "creating model definition data carrier object for [{0}]", arg);
                throw;
            }
        }

        private XDocument GetForwardAttributeProcessDefinition(FileDetailDco currentFile, string forwardProcessId)
        {
            var path = Path.GetDirectoryName(currentFile.Name);
            // The forward id is parsed and written back through Identifier's string form, so an
            // unparsable id throws here. The file name is that string plus .pmx, in the current
            // file's directory.
            var forwardProcess = $@"{path}\\{Identifier.Parse(forwardProcessId)}.pmx";

            if (m_FileSystemAccessService.FileExists(forwardProcess))
            {
                return XDocument.Parse(m_FileSystemAccessService.ReadAllText(forwardProcess));
            }

            // Falls back to the same name with .deleted appended, so the forwarded name still
            // resolves when only that file exists.
            forwardProcess += ".deleted";

            if (m_FileSystemAccessService.FileExists(forwardProcess))
            {
                return XDocument.Parse(m_FileSystemAccessService.ReadAllText(forwardProcess));
            }

            // Returns null when neither file exists, and the caller then leaves processName null.
            return null;
        }
    }
}
