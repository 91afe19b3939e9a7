/*
 * Compresses a file into a gzip file, and expands a gzip file beside itself, using GZipStream over
 * file streams. Source files are opened read-only, and other processes may still read and write
 * them.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace TubeSaver.Utility
{
    public static class GZipHelper
    {
        public static void Compress(string filePath, string savePath)
        {
            Compress(new FileInfo(filePath), savePath);
        }
        public static void Compress(FileInfo fileToCompress, string savePath)
        {
            using (var originalFileStream = fileToCompress.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // Hidden files and files whose extension is exactly .gz are skipped silently: no
                // output is created and no error is raised. The check is case-sensitive, so a .GZ
                // file is still compressed.
                if ((File.GetAttributes(fileToCompress.FullName) & FileAttributes.Hidden) != FileAttributes.Hidden & fileToCompress.Extension != ".gz")
                {
                    // File.Create overwrites savePath if it already exists.
                    using (var compressedFileStream = File.Create(savePath))
                    {
                        using (var compressionStream = new GZipStream(compressedFileStream, CompressionMode.Compress))
                        {
                            originalFileStream.CopyTo(compressionStream);
                        }
                    }
                }
            }
        }

        public static void Decompress(FileInfo fileToDecompress)
        {
            using (var originalFileStream = fileToDecompress.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                string currentFileName = fileToDecompress.FullName;
                // Drops only the last extension, so a.mp4.gz becomes a.mp4, written in the same
                // folder and overwriting any file already there.
                string newFileName = currentFileName.Remove(currentFileName.Length - fileToDecompress.Extension.Length);

                using (var decompressedFileStream = File.Create(newFileName))
                {
                    using (var decompressionStream = new GZipStream(originalFileStream, CompressionMode.Decompress))
                    {
                        decompressionStream.CopyTo(decompressedFileStream);
                        Console.WriteLine("Decompressed: {0}", fileToDecompress.Name);
                    }
                }
            }
        }
    }
}
