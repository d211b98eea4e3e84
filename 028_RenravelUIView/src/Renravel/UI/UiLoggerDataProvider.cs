/*
 * Builds an XML snapshot of application state for the logger. The constructor records the
 * application's product version, the versions of assemblies matching the Solvatro*.dll pattern
 * under the working directory, and a timestamp, once. Every read of Data then assembles a new
 * RenravelStatus element from those values and the optional archive path. AddProjectInfo adds
 * project details only while ProjectDefinition.Current is set. Those details are the name and
 * location, project dependency versions, version control status, components with pending changes
 * and dirty state of editor views. The project properties query the current project on every
 * access rather than caching, and view statuses need the region manager supplied at construction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

using Prism.Regions;

using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Utility;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using MiriRa;
using MiriRa.Common;
using MiriRa.Configuration;
using MiriRa.Project;
using MiriRa.Utility;


namespace Renravel.UI
{
    public class UiLoggerDataProvider : ILoggerDataProvider
    {
        /// <summary>
        /// May be null when the parameterless constructor is used; GetOpenViewStatuses then reports
        /// no views instead of querying regions.
        /// </summary>
        private readonly IRegionManager regionManager;


        /// <summary>
        /// Written to the output only when non-empty and the ArchiveExceptions setting is on, so
        /// setting it alone does not add an ArchiveFile element.
        /// </summary>
        public string ArchiveFilePath { get; set; }


        /// <summary>
        /// Children are appended in a fixed order: dependency list, archive file, timestamp, then
        /// whatever AddProjectInfo adds; each read rebuilds the whole tree.
        /// </summary>
        public XElement Data
        {
            get
            {
                XElement renravelStatus = new XElement("RenravelStatus");

                // add renravel version attr
                renravelStatus.Add(new XAttribute("Version", RenravelVersion));

                // add element for all resolved renravel dependencies along w version
                if (RenravelDependencyVersions.IsNotEmpty())
                {
                    // The list element is attached before it is filled; XElement holds children by
                    // reference, so the Dependency elements added below still appear under it.
                    XElement dependencyList = new XElement("RenravelDependencyVersions");
                    renravelStatus.Add(dependencyList);

                    foreach (var library in RenravelDependencyVersions)
                    {
                        XElement dependencyEl = new XElement("Dependency");
                        dependencyEl.Add(new XAttribute("Name", library.Key));
                        dependencyEl.Add(new XAttribute("Version", library.Value));
                        dependencyList.Add(dependencyEl);
                    }
                }

                // add file attr for archive file added
                if (ArchiveFilePath.IsNotEmpty() && Settings.Current.ArchiveExceptions)
                {
                    XElement archiveFile = new XElement("ArchiveFile");
                    archiveFile.Add(new XAttribute("Path", ArchiveFilePath));
                    renravelStatus.Add(archiveFile);
                }

                // add timestamp element
                XElement timestamp = new XElement("Timestamp");
                // Uses a 12-hour clock with hh and an AM/PM marker from tt, three fractional
                // second digits and a UTC offset from zzz such as +02:00, so readers need not
                // assume a time zone.
                timestamp.Add(new XAttribute("Value", Timestamp.ToString("MM/dd/yyyy hh:mm:ss.fff tt zzz")));
                renravelStatus.Add(timestamp);

                // Adds the project info to the debugger log info.
                AddProjectInfo(renravelStatus);

                return renravelStatus;
            }
        }
        /// <summary>
        /// Null when no project is open; otherwise the path service resolves it from the project's
        /// data object.
        /// </summary>
        public string ProjectPath => ProjectDefinition.Current != null
            ? FileSystemPathService.Current.GetProjectPath(ProjectDefinition.Current.ProjectDco)
            : null;

        /// <summary>
        /// Set to DateTime.Now in the constructor, so it records when the provider was created, not
        /// when Data was read, unless a caller overwrites it.
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Filled once at construction by scanning the working directory; the setter lets callers
        /// replace it.
        /// </summary>
        public Dictionary<string, string> RenravelDependencyVersions { get; set; }


        public string RenravelVersion { get; private set; }


        /// <summary>
        /// Keeps every non-Generic component and only those Generic ones whose model type is not
        /// hidden from the user, orders by display name but yields the internal Name. The query
        /// reruns on each access, so AddProjectInfo's check and loop hit the service twice.
        /// </summary>
        public IEnumerable<string> ComponentsWithPendingChanges => ProjectDefinition.Current != null
            ? ProjectDefinitionService.Current.GetComponentsWithPendingChanges(ProjectDefinition.Current)
                .Where(component =>
                    component.EditableComponent.ComponentType != ComponentType.Generic ||
                    !component.EditableComponent.ModelType.IsModelHiddenFromUser())
                .OrderBy(component => component.EditableComponent.DisplayName)
                .Select(component => component.EditableComponent.Name)
            : null;


        /// <summary>
        /// Null with no open project; otherwise a fresh dictionary built by GetOpenViewStatuses
        /// each time.
        /// </summary>
        public Dictionary<string, string> OpenViewStatuses => ProjectDefinition.Current != null
            ? GetOpenViewStatuses()
            : null;

        /// <summary>
        /// Each access rescans the project directory recursively; AddProjectInfo reads it once for
        /// the emptiness check and again for the loop, so the scan runs twice per Data read.
        /// </summary>
        public Dictionary<string, string> ProjectDependencyVersions => ProjectDefinition.Current != null
            ? GetProjectDependencyVersions(FileSystemPathService.Current.GetProjectPath(ProjectDefinition.Current.ProjectDco))
            : null;

        public string ProjectLocationName => ProjectDefinition.Current?.LocationDco.Name;

        public string ProjectName => ProjectDefinition.Current?.Name;

        /// <summary>
        /// The service result is rendered with ToString, so the XML carries its textual form.
        /// </summary>
        public string VersionControlConnectionStatus => ProjectDefinition.Current != null
            ? ProjectLocationService.Current.GetVersionControlConnectionStatus(ProjectDefinition.Current).ToString()
            : null;


        /// <summary>
        /// The version comes from the file version resource of the executing assembly's file on
        /// disk, and "." resolves against the process's current directory at construction time.
        /// </summary>
        public UiLoggerDataProvider(IRegionManager regionManager)
        {
            // Sets the regionManager.
            this.regionManager = regionManager;

            // Sets the renravel version.
            RenravelVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;

            // Gets the runtime version for each location library and adds it to the dependency list.
            RenravelDependencyVersions = GetProjectDependencyVersions(".");

            // captures log adding time
            Timestamp = DateTime.Now;
        }

        /// <summary>
        /// Supplies a null region manager, so logs built this way carry no open view statuses.
        /// </summary>
        public UiLoggerDataProvider() : this(null)
        {
        }


        /// <summary>
        /// Adds the project info to the debugger log info if this info is available.
        /// </summary>
        private void AddProjectInfo(XElement renravelStatus)
        {
            // With no open project nothing is added, leaving only the application-level elements.
            if (ProjectDefinition.Current != null)
            {
                // add project name attr
                XElement projectEl = new XElement("Project");
                projectEl.Add(new XAttribute("Name", ProjectName));
                projectEl.Add(new XAttribute("Location", ProjectLocationName));
                renravelStatus.Add(projectEl);

                // add element for all resolved project dependencies along w version
                if (ProjectDependencyVersions.IsNotEmpty())
                {
                    XElement dependencyList = new XElement("ProjectDependencyVersions");
                    renravelStatus.Add(dependencyList);

                    foreach (var library in ProjectDependencyVersions)
                    {
                        XElement dependencyEl = new XElement("Dependency");
                        dependencyEl.Add(new XAttribute("Name", library.Key));
                        dependencyEl.Add(new XAttribute("Version", library.Value));
                        dependencyList.Add(dependencyEl);
                    }
                }

                // add version control connection status
                XElement vcConnection = new XElement("VersionControlConnection");
                // Added unconditionally while a project is open, unlike the list elements, which
                // are skipped when empty.
                vcConnection.Add(new XAttribute("Status", VersionControlConnectionStatus));
                renravelStatus.Add(vcConnection);

                // add components with pending changes
                if (ComponentsWithPendingChanges.IsNotEmpty())
                {
                    XElement componentsList = new XElement("ComponentsWithPendingChanges");
                    renravelStatus.Add(componentsList);

                    foreach (var component in ComponentsWithPendingChanges)
                    {
                        XElement componentEl = new XElement("Component");
                        componentEl.Add(new XAttribute("Name", component));
                        componentsList.Add(componentEl);
                    }
                }

                // add components and their statuses for open workspace views
                if (OpenViewStatuses.IsNotEmpty())
                {
                    XElement viewList = new XElement("OpenViewStatuses");
                    renravelStatus.Add(viewList);

                    foreach (var view in OpenViewStatuses)
                    {
                        XElement viewEl = new XElement("View");
                        viewEl.Add(new XAttribute("Name", view.Key));
                        viewEl.Add(new XAttribute("Status", view.Value));
                        viewList.Add(viewEl);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the location library versions needed for the specified path.
        /// </summary>
        /// <param name="path">Specifies the path.</param>
        private Dictionary<string, string> GetProjectDependencyVersions(string path)
        {
            Dictionary<string, string> dependencyList = new Dictionary<string, string>();

            // A relative path such as "." is resolved against the current working directory.
            DirectoryInfo rootDirectory = new DirectoryInfo(path);

            // resolve libraries starting at the specified path
            var libraries = rootDirectory.GetFileSystemInfos("Solvatro*.dll", SearchOption.AllDirectories).AsParallel();

            // for each file, pull its file version etc
            foreach (FileSystemInfo library in libraries)
            {
                // Title and version are read from each matching file's assembly metadata rather
                // than from its file name.
                var assemblyMetadata = ReflectionUtil.GetAssemblyMetadata(library.FullName);

                assemblyMetadata.TryGetValue("AssemblyTitle", out var name);
                assemblyMetadata.TryGetValue("AssemblyVersion", out var version);

                // Keyed by AssemblyTitle through the indexer, so a later file with the same title
                // overwrites an earlier one instead of throwing. Because the sequence is parallel,
                // which duplicate wins is not fixed.
                dependencyList[name] = version;
            }

            return dependencyList;
        }

        /// <summary>
        /// Gets the open view statuses.
        /// </summary>
        private Dictionary<string, string> GetOpenViewStatuses()
        {
            Dictionary<string, string> viewStatuses = new Dictionary<string, string>();

            if (this.regionManager != null)
            {
                // Only views in the primary workspace region are inspected; views in other regions
                // are not reported.
                var views = this.regionManager.Regions[RegionNames.PrimaryWorkSpace].Views;

                foreach (var view in views)
                {
                    // Views that are not editor view models are skipped, since only those expose
                    // dirty state and an editable component.
                    if (view is IEditorViewModel editorViewModel)
                    {
                        bool modelEditorViewIsDirty = editorViewModel.IsDirty;

                        // For example, an editor with unsaved edits reports "Dirty" and one
                        // without reports "Unchanged".
                        string viewStatus = modelEditorViewIsDirty ? "Dirty" : "Unchanged";

                        // Keys are component qualified names, and Add requires each to be distinct
                        // among the inspected views.
                        viewStatuses.Add(editorViewModel.EditableComponent.QualifiedName, viewStatus);
                    }
                }
            }

            // Returns an empty dictionary when no region manager was supplied, which
            // AddProjectInfo treats as nothing to emit.
            return viewStatuses;
        }
    }
}
