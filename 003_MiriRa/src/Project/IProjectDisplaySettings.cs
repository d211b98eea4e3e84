namespace MiriRa.Project
{
	/// <summary>
	/// Defines the contract that represents the display settings for a project.
	/// </summary>
	public interface IProjectDisplaySettings
	{
		#region Public Properties

		/// <summary>
		/// Gets or sets the default locale of the project.
		/// </summary>
		string DefaultLocale { get; set; }

		/// <summary>
		/// Gets or sets the default spinner of the project.
		/// </summary>
		string DefaultSpinner { get; set; }

		/// <summary>
		/// Gets or sets the default path for local content.
		/// </summary>
		string DefaultContentPath { get; set; }

		/// <summary>
		/// Gets or sets the default theme of the project.
		/// </summary>
		string DefaultTheme { get; set; }

		/// <summary>
		/// Gets or sets the default view size of the project.
		/// </summary>
		string DefaultViewSize { get; set; }

		/// <summary>
		/// Gets or sets the print theme of the project.
		/// </summary>
		string PrintTheme { get; set; }

		#endregion Public Properties
	}
}
