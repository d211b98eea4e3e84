using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Configuration;
using MiriRa.Project;

namespace MiriRa.Configuration
{
	/// <summary>
	/// Provides access to the masking options supported by the texting framework.
	/// </summary>
	public class MaskProvider : IMaskProvider
	{
		private XDocument _maskTemplatesDocument;
		private List<MaskTemplate> _maskTemplates;

	    /// <summary>
        /// Gets the global instance of the mask provider.
        /// </summary>
        public static IMaskProvider Current => _current ?? (_current = new MaskProvider());

        private static IMaskProvider _current;

		/// <summary>
		/// Gets the collection of mask templates.
		/// </summary>
		public IEnumerable<MaskTemplate> MaskTemplates => _maskTemplates ?? (_maskTemplates = LoadMaskTemplates());

		/// <summary>
		/// Gets the collection of mask categories.
		/// </summary>
		public IEnumerable<string> MaskCategories => MaskTemplates.Select(template => template.Category).Distinct();

		/// <summary>
		/// Gets or creates the mask templates document within the local project.
		/// </summary>
		private XDocument EnsureMaskTemplatesDocument()
		{
			if (_maskTemplatesDocument == null)
			{
				_maskTemplatesDocument = LoadXDocument();
			}
			return _maskTemplatesDocument;
		}

		/// <summary>
		/// Loads the document containing mask templates from the project repository.
		/// </summary>
		private List<MaskTemplate> LoadMaskTemplates()
		{
			var maskTemplates = new List<MaskTemplate>();
			XElement rootElement = EnsureMaskTemplatesDocument().Root;
			// A missing file gives a document with no root, which yields an empty list rather than
			// an error.
			if (rootElement != null)
			{
				foreach (XElement maskTemplateElement in rootElement.Elements("Mask"))
				{
					// Each Mask element must carry all four attributes. One missing attribute
					// aborts the whole load.
					maskTemplates.Add(
						new MaskTemplate(
							maskTemplateElement.RequiredAttribute("Category"),
							maskTemplateElement.RequiredAttribute("Description"),
							maskTemplateElement.RequiredAttribute("MaskString"),
							maskTemplateElement.RequiredAttribute("Example")));
				}
			}
			return maskTemplates;
		}

		/// <summary>
		/// Loads the xml documement containing the mask templates.
		/// </summary>
		private XDocument LoadXDocument()
		{
			string maskTemplatePath = ProjectDefinition.Current.GetLocalMaskConfigPath();
			var maskTemplatesDocument = new XDocument();
			// A missing file is treated as having no templates rather than as an error.
			if (File.Exists(maskTemplatePath))
			{
				maskTemplatesDocument = XDocument.Load(maskTemplatePath);
			}
			return maskTemplatesDocument;
		}
	}
}
