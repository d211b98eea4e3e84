using System;
using System.Windows.Media;

namespace EvneVex.UI.Imaging
{
  /// <summary>
  /// Provides an easy repository for static XAML resources.
  /// </summary>
  public static class CommonImages
  {

    #region Private fields

    /// <summary>
    /// Loaded on first use, and every icon below reads its key from this one dictionary.
    /// </summary>
    private static Lazy<System.Windows.ResourceDictionary> _xamlIconResources = new Lazy<System.Windows.ResourceDictionary>(() => new System.Windows.ResourceDictionary() { Source = new Uri(EvneVexPackUris.Icons + "Icons.xaml") });
    private static Lazy<ImageSource> CreateIcon(ResourceKeys resourceKey)
    {
      // A resource that is not a DrawingImage throws InvalidCastException when the icon is
      // created. A missing key yields null.
      return new Lazy<ImageSource>(() => { return (DrawingImage)(_xamlIconResources.Value[resourceKey]); });
    }

    #endregion

    #region Properties

    /// <summary>
    /// Each Lazy field must stay declared above its property. Static initializers run in text order
    /// and each property reads its field's Value during type initialization, so all icons load the
    /// first time the class is used.
    /// </summary>
    private static readonly Lazy<ImageSource> _statusAlertIcon = CreateIcon(ResourceKeys.StatusAlertIcon16);
    /// <summary>
    /// 16x16 Alert icon.
    /// </summary>
    public static ImageSource StatusAlertIcon16 { get; } = _statusAlertIcon.Value;

    private static readonly Lazy<ImageSource> _statusHelpIcon = CreateIcon(ResourceKeys.StatusHelpIcon16);
    /// <summary>
    /// 16x16 Help icon.
    /// </summary>
    public static ImageSource StatusHelpIcon16 { get; } = _statusHelpIcon.Value;

    private static readonly Lazy<ImageSource> _statusInformationIcon = CreateIcon(ResourceKeys.StatusInformationIcon16);
    /// <summary>
    /// 16x16 Information icon.
    /// </summary>
    public static ImageSource StatusInformationIcon16 { get; } = _statusInformationIcon.Value;

    private static readonly Lazy<ImageSource> _statusInvalidIcon = CreateIcon(ResourceKeys.StatusInvalidIcon16);
    /// <summary>
    /// 16x16 Invalid icon.
    /// </summary>
    public static ImageSource StatusInvalidIcon16 { get; } = _statusInvalidIcon.Value;

    private static readonly Lazy<ImageSource> _statusOkIcon = CreateIcon(ResourceKeys.StatusOkIcon16);
    /// <summary>
    /// 16x16 Ok icon.
    /// </summary>
    public static ImageSource StatusOkIcon16 { get; } = _statusOkIcon.Value;

    private static readonly Lazy<ImageSource> _statusOkNewIcon = CreateIcon(ResourceKeys.StatusOkNewIcon16);
    /// <summary>
    /// 16x16 OkNew icon.
    /// </summary>
    public static ImageSource StatusOkNewIcon16 { get; } = _statusOkNewIcon.Value;

    private static readonly Lazy<ImageSource> _statusSecurityCriticalIcon = CreateIcon(ResourceKeys.StatusSecurityCriticalIcon16);
    /// <summary>
    /// 16x16 Security Critical icon.
    /// </summary>
    public static ImageSource StatusSecurityCriticalIcon16 { get; } = _statusSecurityCriticalIcon.Value;

    private static readonly Lazy<ImageSource> _statusSecurityOkIcon = CreateIcon(ResourceKeys.StatusSecurityOkIcon16);
    /// <summary>
    /// 16x16 Security Ok icon.
    /// </summary>
    public static ImageSource StatusSecurityOkIcon16 { get; } = _statusSecurityOkIcon.Value;

    private static readonly Lazy<ImageSource> _statusSecurityWarningIcon = CreateIcon(ResourceKeys.StatusSecurityWarningIcon16);
    /// <summary>
    /// 16x16 Security Warning icon.
    /// </summary>
    public static ImageSource StatusSecurityWarningIcon16 { get; } = _statusSecurityWarningIcon.Value;

    private static readonly Lazy<ImageSource> _statusWarningIcon = CreateIcon(ResourceKeys.StatusWarningIcon16);
    /// <summary>
    /// 16x16 Warning icon.
    /// </summary>
    public static ImageSource StatusWarningIcon16 { get; } = _statusWarningIcon.Value;
    #endregion
  }
}
