/*
 * Cuts a file name at the last occurrence of a marker, by default the last dot.
 */
using System;

namespace TeldaLin
{
    public class FileUtil
    {
        public static string RemoveFileEnding(string fileName, string ending = ".")
        {
            // Example: "archive.tar.gz" becomes "archive.tar"; if the marker is not found the name
            // is returned unchanged.
            int pos = fileName.LastIndexOf(ending);
            if (pos >= 0) fileName = fileName.Substring(0, pos);
            return fileName;
        }
    }
}
