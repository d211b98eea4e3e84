/*
 * Declares the build service for a project. It runs a build to a path, manages the build, database
 * and source directories, generates web and preview content, and reports disk usage and build
 * state. Errors are reported through the BuildError event as well as through the bool result of
 * Build. Because this is a C# event, handlers attached after a build has started miss any errors
 * already raised.
 */
using System;
using System.Collections.Generic;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.View;

namespace MiriRa.Build
{
  public interface IBuildService
  {
    #region Events

    event EventHandler<BuildServiceErrorEventArgs> BuildError;

    #endregion

    #region Methods

    /// <summary>
    /// Takes a path and a build context rather than a project definition, unlike the directory and
    /// status members below.
    /// </summary>
    bool Build(string projectBuildPath, BuildOption buildOption, IBuildContext buildContext);

    long CalculateDiskSpaceUsed(IProjectDefinition projectDefinition);

    /// <summary>
    /// Both optional flags default to false, so callers must opt in to removing preview and
    /// database content.
    /// </summary>
    void ClearBuildDirectory(IProjectDefinition projectDefinition, bool removePreview = false, bool removeDatabase = false);

    void ClearDatabaseDirectory(IProjectDefinition projectDefinition);

    void ClearBuildSourceContent(string buildPath);

    IEnumerable<IEntityDefinition> DetermineEntitiesHavingEvents(IOperatingContext operatingContext);

    IEnumerable<IEntityDefinition> DetermineServiceParameterModels(IOperatingContext operatingContext);

    /// <summary>
    /// GenerateWebContent and GeneratePreviewWebContent take identical parameters, including a
    /// preview definition, and differ only by name.
    /// </summary>
    void GenerateWebContent(
      string viewContentRootPath, string resourcesPath, BuildOption buildOption, IBuildContext buildContext,
      IViewElementContainerDefinition previewDefinition
    );

    void GeneratePreviewWebContent(
      string viewContentRootPath, string resourcesPath, BuildOption buildOption, IBuildContext buildContext,
      IViewElementContainerDefinition previewDefinition
    );

    bool IsBuildDirectoryPopulated(IProjectDefinition projectDefinition);

    void ResetPreviousBuildStatus(IProjectDefinition projectDefinition);

    #endregion
  }
}
