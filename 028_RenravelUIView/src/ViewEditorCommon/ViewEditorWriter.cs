using System.IO;

namespace Renravel.UI.View.ViewEditorCommon
{
    /// <summary>
    /// ViewEditorWriter
    /// </summary>
    public abstract class ViewEditorWriter
    {
        #region Private Fields
        /// <summary>
        /// Text accumulates for the writer's lifetime and is never cleared, so each file written
        /// holds everything written before it.
        /// </summary>
        private readonly StringWriter writer;
        private int tabFactor;
        private string tabString;
        private bool newTabs;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewEditorWriter"/> class.
        /// </summary>
        protected ViewEditorWriter()
        {
            this.tabFactor = 0;
            this.tabString = string.Empty;
            // True forces the tab string to be built on first use.
            this.newTabs = true;
            this.writer = new StringWriter();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Writes the specified line.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <param name="useLine">if set to <c>true</c> use line.</param>
        public void Write(string line, bool useLine)
        {
            // writes and attaches new line at the end, with tab
            if (useLine)
            {
                // Indentation is added before every piece, including ones written without a line
                // break.
                this.writer.WriteLine(this.RetrieveTabString() + line);
            }
            else // writes without attaching new line at the end, with tab
            {
                this.writer.Write(this.RetrieveTabString() + line);
            }
        }

        /// <summary>
        /// Writes the file.
        /// </summary>
        /// <param name="outputFilePath">The output file path.</param>
        public void WriteFile(string outputFilePath)
        {
            var directory = Path.GetDirectoryName(outputFilePath);

            // GetDirectoryName returns null for a root path; then no folder is created.
            if (directory != null)
            {
                // makes sure that the path exists
                Directory.CreateDirectory(directory);
            }

            // writes contents to file
            File.WriteAllText(outputFilePath, this.writer.ToString());
        }

        /// <summary>
        /// Increases tabs on line
        /// </summary>
        public void IncreaseTab()
        {
            this.tabFactor++;
            this.newTabs = true;
        }

        /// <summary>
        /// Decreases tabs on line
        /// </summary>
        public void DecreaseTab()
        {
            this.tabFactor--;

            if (this.tabFactor < 0)
            {
                // Depth never goes below zero, so extra decreases are ignored.
                this.tabFactor = 0;
            }

            this.newTabs = true;
        }

        /// <summary>
        /// Returns tab factor
        /// </summary>
        /// <returns></returns>
        public int GetTabFactor()
        {
            return this.tabFactor;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Determines whether newTab is true and then adjusts the tabString accordingly.
        /// </summary>
        /// <returns>The newly adjusted tab string.</returns>
        private string RetrieveTabString()
        {
            // The tab string is rebuilt only after a depth change, four spaces per level, e.g.
            // depth 2 gives eight spaces.
            if (this.newTabs)
            {
                this.newTabs = false;

                this.tabString = string.Empty;

                for (var i = 0; i < this.tabFactor; i++)
                    this.tabString += "    ";
            }

            return this.tabString;
        }
        #endregion
    }
}
