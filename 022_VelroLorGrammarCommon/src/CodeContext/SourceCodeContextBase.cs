/*
 * Gathers the input and output paths, one sub-context per settings section, and an indentation
 * counter that code generation shares. The settings constructor builds each sub-context from the
 * matching section of IParserSettings. ResetTab, IncreaseTab and DecreaseTab move
 * CurrentIndentationAmount in steps of TabSize. Clone copies the paths and the indentation state
 * and clones every sub-context, so work on a copy does not change the original's sub-context
 * objects.
 */
using VelroLor.Grammar.Common.Interface;
using System;

namespace VelroLor.Grammar.Common.CodeContext
{
    public class SourceCodeContextBase : ICloneable
    {
        public string InputPath { get; set; }

        public string OutputPath { get; set; }

        public ProjectContext Project { get; set; }

        public BuildContext Build { get; set; }

        public IdentityTokenContext IdentityToken { get; set; }

        public EntityClassificationContext EntityClassification { get; set; }

        public ServiceContext ServiceContext { get; set; }

        public ViewElementContext ViewElementContext { get; set; }

        public DebugContext Debug { get; set; }

        public int TabSize { get; set; }

        /// <summary>
        /// Starts at 0 and has a private setter, so only the tab methods and Clone change it.
        /// </summary>
        public int CurrentIndentationAmount { get; private set; }

        protected SourceCodeContextBase()
        {
        }

        /// <summary>
        /// parserSettings itself must not be null because it is read directly. Null handling for
        /// each section is left to that context's constructor: ServiceContext and
        /// ViewElementContext accept null. TabSize is fixed at 4 here, and the indentation stays at
        /// 0 until ResetTab runs.
        /// </summary>
        protected SourceCodeContextBase(IParserSettings parserSettings)
        {
            InputPath = parserSettings.InputPath;
            OutputPath = parserSettings.OutputPath;
            Project = new ProjectContext(parserSettings.Project);
            Build = new BuildContext(parserSettings.Build);
            IdentityToken = new IdentityTokenContext(parserSettings.IdentityToken);
            EntityClassification = new EntityClassificationContext(parserSettings.EntityClassification);
            ServiceContext = new ServiceContext(parserSettings.ServiceSettings);
            ViewElementContext = new ViewElementContext(parserSettings.ViewElementSettings);
            Debug = new DebugContext(parserSettings.Debug);
            TabSize = 4;
        }

        /// <summary>
        /// With TabSize 4: ResetTab gives 4, IncreaseTab gives 8, and DecreaseTab twice gives 0.
        /// Nothing stops the value going below zero, so one more DecreaseTab gives -4.
        /// </summary>
        public void ResetTab() => CurrentIndentationAmount = TabSize;

        public void IncreaseTab() => CurrentIndentationAmount += TabSize;

        public void DecreaseTab() => CurrentIndentationAmount -= TabSize;

        /// <summary>
        /// Creates a plain SourceCodeContextBase. Subclasses override this method so that the clone
        /// keeps the derived type, and they reuse the protected helper.
        /// </summary>
        public virtual object Clone()
        {
            SourceCodeContextBase newSourceCodeContext = new SourceCodeContextBase();
            Clone(ref newSourceCodeContext, this);
            return newSourceCodeContext;
        }

        /// <summary>
        /// Calls Clone on every sub-context, so each of them must be non-null.
        /// CurrentIndentationAmount is copied so the clone keeps writing at the same indentation
        /// level as the original.
        /// </summary>
        protected void Clone(ref SourceCodeContextBase newSourceCodeContextBase, SourceCodeContextBase originalSourceCodeContextBase)
        {
            newSourceCodeContextBase.InputPath = originalSourceCodeContextBase.InputPath;
            newSourceCodeContextBase.OutputPath = originalSourceCodeContextBase.OutputPath;
            newSourceCodeContextBase.Project = (ProjectContext)originalSourceCodeContextBase.Project.Clone();
            newSourceCodeContextBase.Build = (BuildContext)originalSourceCodeContextBase.Build.Clone();
            newSourceCodeContextBase.IdentityToken = (IdentityTokenContext)originalSourceCodeContextBase.IdentityToken.Clone();
            newSourceCodeContextBase.EntityClassification = (EntityClassificationContext)originalSourceCodeContextBase.EntityClassification.Clone();
            newSourceCodeContextBase.ServiceContext = (ServiceContext)originalSourceCodeContextBase.ServiceContext.Clone();
            newSourceCodeContextBase.ViewElementContext = (ViewElementContext)originalSourceCodeContextBase.ViewElementContext.Clone();
            newSourceCodeContextBase.Debug = (DebugContext)originalSourceCodeContextBase.Debug.Clone();
            newSourceCodeContextBase.CurrentIndentationAmount = originalSourceCodeContextBase.CurrentIndentationAmount;
            newSourceCodeContextBase.TabSize = originalSourceCodeContextBase.TabSize;
        }
    }
}
