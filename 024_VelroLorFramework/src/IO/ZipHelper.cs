/*
 * Zips and unzips through the Windows Shell COM objects, which open both a folder and a zip file
 * as a Shell folder, so one Execute copies the source's items into the destination in either
 * direction.
 */
using System;
using System.Runtime.InteropServices;
using Shell32;

namespace VelroLor.Framework.IO
{
    public static class ZipHelper
    {
        public static void Zip(string sourceFolderPath, string destinationZipFilePath)
        {
            // An existing archive is kept as it is, so zipping into it adds to its current
            // contents.
            if (!System.IO.File.Exists(destinationZipFilePath))
            {
                // An empty zip archive consists only of the end of central directory record.
                byte[] emptyZip = new byte[22];
                emptyZip[0] = 0x50;
                emptyZip[1] = 0x4B;
                emptyZip[2] = 0x05;
                emptyZip[3] = 0x06;
                System.IO.File.WriteAllBytes(destinationZipFilePath, emptyZip);
            }

            Execute(sourceFolderPath, destinationZipFilePath);
        }

        public static void Unzip(string sourceZipFilePath, string destinationFolderPath)
        {
            Execute(sourceZipFilePath, destinationFolderPath);
        }

        private static void Execute(string sourcePath, string destinationPath)
        {
            Shell shellApp = new Shell();

            Folder sourceDestinationFolder = shellApp.NameSpace(sourcePath);
            Folder destinationDestinationFolder = shellApp.NameSpace(destinationPath);

            // Items() takes every entry of the source, and CopyHere places them into the
            // destination folder or archive.
            destinationDestinationFolder.CopyHere(sourceDestinationFolder.Items(), 4);
        }
    }
}
