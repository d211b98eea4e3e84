/*
 * Loads model definitions from a model folder tree for one project. LoadModelDefinitions asks the
 * model file system DAO for entries with the given extension, down to SearchDepth levels. Every
 * overload then funnels into the Func-based LoadComponentDefinitions, which walks directories
 * recursively and hands each file to the subclass's CreateModelDefinitionDco. A null result means
 * the file is not a model of this kind and it is left out. An exception from one file is logged
 * and that file is skipped, while errors outside the per-file step are logged and rethrown at each
 * level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.ServiceLocation;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace Renravel.Dal
{
    public abstract class ModelDefinitionDao : IModelDefinitionDao
    {
        private readonly IModelFileSystemDao _modelFileSystemDao;

        /// <summary>
        /// Implemented per model kind: return null to skip the file, or throw to have it logged and
        /// skipped.
        /// </summary>
        protected abstract ModelDefinitionDco CreateModelDefinitionDco(FileDetailDco fileDetailDco,
                                                                       ProjectDco projectDco,
                                                                       LibraryDco libraryDco);

        /// <summary>
        /// Maximum folder depth passed to FindModels; subclasses may override it.
        /// </summary>
        protected virtual int SearchDepth => 3;

        /// <summary>
        /// Resolved from the service locator on every access rather than held in a field.
        /// </summary>
        protected ISettings Settings => ServiceFactory.Current.GetSingleton<ISettings>();

        protected ModelDefinitionDao(IModelFileSystemDao modelFileSystemDao)
        {
            _modelFileSystemDao = modelFileSystemDao;
        }

        public IEnumerable<EditableComponentDco> LoadModelDefinitions(ProjectDco projectDco,
                                                                      LibraryDco libraryDco,
                                                                      string modelPath,
                                                                      string modelFileExtension)
        {
            try
            {
                // The search result is copied into a list before loading, so the found entries are
                // enumerated once here.
                var modelFileDetailDcos = new List<FileDetailDco>();
                modelFileDetailDcos.AddRange(_modelFileSystemDao.FindModels(modelPath,
                                                                            new[] { modelFileExtension },
                                                                            SearchDepth));

                return LoadComponentDefinitions(projectDco,
                                                libraryDco,
                                                modelFileDetailDcos);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                                             "loading model definition data carrier objects from path [{0}]",
                                             modelPath);

                throw;
            }
        }

        public IEnumerable<EditableComponentDco> LoadComponentDefinitions(ProjectDco projectDco,
                                                                          LibraryDco libraryDco,
                                                                          IEnumerable<FileDetailDco> modelFileDetailDcos)
        {
            try
            {
                Dictionary<FileDetailDco, EditableComponentDco> editableComponentDcos;
                LoadComponentDefinitions(projectDco,
                                         libraryDco,
                                         modelFileDetailDcos,
                                         out editableComponentDcos);

                // Only the definitions are returned; the dictionary's file keys are dropped. The
                // Select is deferred, so it reads the dictionary when the caller enumerates it.
                return editableComponentDcos.Select(entry => entry.Value);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                                             "loading model definition data carrier objects");

                throw;
            }
        }

        public void LoadComponentDefinitions(ProjectDco projectDco,
                                             LibraryDco libraryDco,
                                             IEnumerable<FileDetailDco> modelFileDetailDcos,
                                             out Dictionary<FileDetailDco, EditableComponentDco> editableComponentDcos)
        {
            try
            {
                LoadComponentDefinitions(projectDco,
                                         file => libraryDco,
                                         modelFileDetailDcos,
                                         out editableComponentDcos);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                                             "loading model definition data carrier objects");

                throw;
            }
        }

        public void LoadComponentDefinitions(ProjectDco projectDco,
                                             Func<string, LibraryDco> getLibrary,
                                             IEnumerable<FileDetailDco> modelFileDetailDcos,
                                             out Dictionary<FileDetailDco, EditableComponentDco> editableComponentDcos)
        {
            try
            {
                // Assigned before the loop, so the out parameter has a value on normal return; an
                // empty input yields an empty dictionary.
                editableComponentDcos = new Dictionary<FileDetailDco, EditableComponentDco>();

                foreach (var fileDetailDco in modelFileDetailDcos)
                {
                    // Directories recurse with the same project and library lookup, and their
                    // results are merged into this level's dictionary. The output is therefore
                    // flat and keyed by file entry.
                    if (fileDetailDco.IsDirectory)
                    {
                        Dictionary<FileDetailDco, EditableComponentDco> childComponentDefinitions;
                        LoadComponentDefinitions(projectDco,
                                                 getLibrary,
                                                 fileDetailDco.ChildItems,
                                                 out childComponentDefinitions);

                        editableComponentDcos.AddRange(childComponentDefinitions);
                    }
                    else
                    {
                        // This inner catch does not rethrow. A file that fails to load is logged
                        // with its name and left out, and the loop continues with the next entry.
                        try
                        {
                            var modelDefinitionDco = CreateModelDefinitionDco(fileDetailDco,
                                                                              projectDco,
                                                                              getLibrary(fileDetailDco.Name));

                            if (modelDefinitionDco != null)
                            {
                                editableComponentDcos.Add(fileDetailDco, modelDefinitionDco);
                            }
                        }
                        catch (Exception exception)
                        {
                            ExceptionLogger.LogException(exception,
                                                         "loading model [{0}]",
                                                         fileDetailDco.Name);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                                             "loading model definition data carrier objects");

                throw;
            }
        }
    }
}
