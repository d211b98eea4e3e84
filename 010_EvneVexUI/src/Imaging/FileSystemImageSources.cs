using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EvneVex.UI.Imaging
{
  /// <summary>
  /// Gets ImageSources for various common filesystem resources.
  /// </summary>
  public static class FileSystemImageSources
  {
    #region Private classes

    /// <summary>
    /// The four variants the shell returns for one extension: small and large, each with and
    /// without the link overlay.
    /// </summary>
    private class Images
    {
      public ImageSource Small { get; set; }
      public ImageSource SmallWithOverlay { get; set; }
      public ImageSource Large { get; set; }
      public ImageSource LargeWithOverlay { get; set; }
    }
    #endregion
    #region Fields

    private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
    private const uint SHGFI_SMALLICON = 0x1;
    private const uint SHGFI_OPENICON = 0x2;
    private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
    private const uint SHGFI_ICON = 0x100;
    private const uint SHGFI_LINKOVERLAY = 0x8000;

    /// <summary>
    /// Cache keyed by extension. Entries are added by GetIcons and never removed.
    /// </summary>
    private static Dictionary<string, Images> _extensionIconImageTable = new Dictionary<string, Images>();
    #endregion

    #region Constructors

    static FileSystemImageSources()
    {
      // These names serve as cache keys. Because SHGFI_USEFILEATTRIBUTES is set, no such file has
      // to exist. Each is added to the cache, so the three names must stay distinct.
      var folderOpenIcon = GetIcons("openImagesExtension", 0x10, SHGFI_OPENICON);
      SmallFolderOpenIcon = folderOpenIcon.Small;
      SmallFolderOpenIconWithOverlay = folderOpenIcon.SmallWithOverlay;
      LargeFolderOpenIcon = folderOpenIcon.Large;
      LargeFolderOpenIconWithOverlay = folderOpenIcon.LargeWithOverlay;

      // Same attributes as the open folder, but without SHGFI_OPENICON.
      var folderClosedIcon = GetIcons("closedImagesExtension", 0x10, 0x0);
      SmallFolderClosedIcon = folderClosedIcon.Small;
      SmallFolderClosedIconWithOverlay = folderClosedIcon.SmallWithOverlay;
      LargeFolderClosedIcon = folderClosedIcon.Large;
      LargeFolderClosedIconWithOverlay = folderClosedIcon.LargeWithOverlay;

      var fileIcon = GetIcons("genericImagesExtension", FILE_ATTRIBUTE_NORMAL, 0x0);
      SmallGenericFileIcon = fileIcon.Small;
      SmallGenericFileIconWithOverlay = fileIcon.SmallWithOverlay;
      LargeGenericFileIcon = fileIcon.Large;
      LargeGenericFileIconWithOverlay = fileIcon.LargeWithOverlay;
    }
    #endregion
    #region Properties

    /// <summary>
    /// Gets the small open folder icon.
    /// </summary>
    /// <value>The small open folder icon.</value>
    public static ImageSource SmallFolderOpenIcon { get; }

    /// <summary>
    /// Gets the small open folder icon.
    /// </summary>
    /// <value>The small open folder icon.</value>
    public static ImageSource SmallFolderOpenIconWithOverlay { get; }

    /// <summary>
    /// Gets the small closed folder icon.
    /// </summary>
    /// <value>The small closed folder icon.</value>
    public static ImageSource SmallFolderClosedIcon { get; }

    /// <summary>
    /// Gets the small closed folder icon.
    /// </summary>
    /// <value>The small closed folder icon.</value>
    public static ImageSource SmallFolderClosedIconWithOverlay { get; }

    /// <summary>
    /// Gets the small generic file icon.
    /// </summary>
    /// <value>The small generic file icon.</value>
    public static ImageSource SmallGenericFileIcon { get; }

    /// <summary>
    /// Gets the small generic file icon.
    /// </summary>
    /// <value>The small generic file icon.</value>
    public static ImageSource SmallGenericFileIconWithOverlay { get; }

    /// <summary>
    /// Gets the large open folder icon.
    /// </summary>
    /// <value>The large open folder icon.</value>
    public static ImageSource LargeFolderOpenIcon { get; }

    /// <summary>
    /// Gets the large open folder icon.
    /// </summary>
    /// <value>The large open folder icon.</value>
    public static ImageSource LargeFolderOpenIconWithOverlay { get; }

    /// <summary>
    /// Gets the large closed folder icon.
    /// </summary>
    /// <value>The large closed folder icon.</value>
    public static ImageSource LargeFolderClosedIcon { get; }

    /// <summary>
    /// Gets the large closed folder icon.
    /// </summary>
    /// <value>The large closed folder icon.</value>
    public static ImageSource LargeFolderClosedIconWithOverlay { get; }

    /// <summary>
    /// Gets the large generic file icon.
    /// </summary>
    /// <value>The large generic file icon.</value>
    public static ImageSource LargeGenericFileIcon { get; }

    /// <summary>
    /// Gets the large generic file icon.
    /// </summary>
    /// <value>The large generic file icon.</value>
    public static ImageSource LargeGenericFileIconWithOverlay { get; }
    #endregion

    #region Public methods

    /// <summary>
    /// Gets the shell icon for a given file or file extension.  If only the extension is known,
    /// preface it with a '.' as in '.txt'
    /// </summary>
    /// <param name="fileName">Filename or extension to get the icon for.</param>
    /// <param name="includeLinkOverlay"><c>true</c> to include the link overlay, otherwise <c>false</c>.</param>
    /// <returns>The icon ImageSource for the given extension -or- a generic ImageSource if one cannot be found.</returns>
    public static ImageSource GetSmallFileIcon(string fileName, bool includeLinkOverlay = false)
    {
      var images = GetFileIcons(fileName);
      if (includeLinkOverlay)
      {
        return images.SmallWithOverlay;
      }

      return images.Small;
    }

    /// <summary>
    /// Gets the shell icon for a given file or file extension.  If only the extension is known,
    /// preface it with a '.' as in '.txt'
    /// </summary>
    /// <param name="fileName">Filename or extension to get the icon for.</param>
    /// <param name="includeLinkOverlay"><c>true</c> to include the link overlay, otherwise <c>false</c>.</param>
    /// <returns>The icon ImageSource for the given extension -or- a generic ImageSource if one cannot be found.</returns>
    public static ImageSource GetLargeFileIcon(string fileName, bool includeLinkOverlay = false)
    {
      var images = GetFileIcons(fileName);
      if (includeLinkOverlay)
      {
        return images.LargeWithOverlay;
      }

      return images.Large;
    }
    #endregion
    #region Private methods

    private static Images GetFileIcons(string fileName)
    {
      // Only the extension is used, so "a.txt" and "b.txt" share one cache entry.
      var fileExtension = Path.GetExtension(fileName);
      // GetIcons adds the entry itself. It is reached only on a miss, so it never tries to add a
      // duplicate key.
      if (!_extensionIconImageTable.TryGetValue(fileExtension, out var images))
      {
        images = GetIcons(fileExtension, FILE_ATTRIBUTE_NORMAL, 0x0);
      }

      return images;
    }

    private static Images GetIcons(string fileExtension, uint fileAttributes, uint flags)
    {
      var images = new Images();
      // The shell returns an icon handle only with SHGFI_ICON. SHGFI_USEFILEATTRIBUTES makes it go
      // by name and attributes instead of an existing file.
      flags |= SHGFI_USEFILEATTRIBUTES | SHGFI_ICON;
      images.Large = GetShellImageSource(fileExtension, fileAttributes, flags);
      // The overlay flag is added per call rather than stored in flags, so it never carries into
      // the next lookup.
      images.LargeWithOverlay = GetShellImageSource(fileExtension, fileAttributes, flags | SHGFI_LINKOVERLAY);
      // Large icons must be fetched before this bit is set, because every call after it returns
      // the small size.
      flags |= SHGFI_SMALLICON;
      images.Small = GetShellImageSource(fileExtension, fileAttributes, flags);
      images.SmallWithOverlay = GetShellImageSource(fileExtension, fileAttributes, flags | SHGFI_LINKOVERLAY);

      // A null extension is returned without being cached.
      if (fileExtension != null)
      {
        _extensionIconImageTable.Add(fileExtension, images);
      }
      return images;
    }

    private static ImageSource GetShellImageSource(string fileExtension, uint fileAttributes, uint flags)
    {
      ImageSource iconImage = null;
      // hIcon starts at zero, so the finally block can tell whether the shell handed back a
      // handle.
      var fileInfo = new ShellUtility.SHFILEINFO();
      try
      {
        // The struct size tells the shell how large the buffer is. The return value is not
        // checked, so a failed lookup leaves hIcon at zero.
        ShellUtility.SHGetFileInfo(fileExtension, fileAttributes, ref fileInfo, (uint)Marshal.SizeOf(fileInfo), flags);

        iconImage = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(fileInfo.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
      }
      finally
      {
        // An icon handle obtained with SHGFI_ICON belongs to the caller, and it is destroyed here
        // whether or not the conversion succeeded.
        if (fileInfo.hIcon != (IntPtr)0)
        {
          ShellUtility.DestroyIcon(fileInfo.hIcon);
        }
      }
      return iconImage;
    }
    #endregion
  }
}
