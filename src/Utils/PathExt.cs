using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

namespace Utils
{
    public class PathExt
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        static extern uint GetShortPathName(string lpszLongPath, StringBuilder lpszShortPath, int cchBuffer);

        [DllImport("kernel32.dll",
            CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint GetLongPathName(string ShortPath, StringBuilder sb, int buffer);

        static Regex _legalPath;
        private static Regex LegalPath
        {
            get
            {
                if (_legalPath == null)
                {
                    // Optional drive letter and leading slash, then one or more segments free of
                    // <>:"|?*, each optionally ending with either slash; an empty string does not
                    // match.
                    var regex = @"^(?:[a-z]:)?[\\/]?(?:(?>[^<>:""|?*/\\]+)[\\/]?)+$";
                    _legalPath = new Regex(regex, RegexOptions.IgnoreCase | RegexOptions.Compiled);
                }

                return _legalPath;
            }
        }

        public static bool IsValid(string path)
        {
            return LegalPath.IsMatch(path);
        }

        public static bool IsValidOrEmpty(string path)
        {
            // Throws on null because Trim is called before the empty check.
            path = path.Trim();

            return String.IsNullOrEmpty(path) || IsValid(path);
        }

        public static string Relativize(string basePath, string absolutePath)
        {
            // Splits on the platform separator only, so forward slashes stay inside segments.
            string[] baseDirs = basePath.Trim(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);
            string[] absDirs = absolutePath.Trim(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);

            // Get the shortest of the two paths
            int len = Math.Min(baseDirs.Length, absDirs.Length);

            // Use to determine where in the loop we exited
            int lastCommonRoot = 0;
            int index;

            // Find common root
            for (index = 0; index < len; index++)
            {
                // Segments are compared case-insensitively, matching Windows paths.
                if (baseDirs[index].ToLower().Equals(absDirs[index].ToLower()))
                    lastCommonRoot = index + 1;
                else break;
            }

            // If we didn't find a common prefix then return the absolute path
            if (lastCommonRoot == 0)
            {
                // Nothing shared, e.g. different drives, so no relative form exists.
                return absolutePath;
            }

            // Build up the relative path
            string relativePath = string.Empty;

            // Add on the ..
            for (index = lastCommonRoot; index < baseDirs.Length; index++)
            {
                // Each remaining base segment becomes one ".."; base C:\a\b\c with target C:\a\x
                // gives ..\..\x.
                if (index > lastCommonRoot)
                    relativePath += Path.DirectorySeparatorChar;

                relativePath += "..";
            }

            // Same base directory: start from "." so the leading ".\" can be stripped below,
            // giving a plain "x".
            if (relativePath.Length == 0)
                relativePath = ".";

            // Add on the folders
            for (index = lastCommonRoot; index < absDirs.Length; index++)
            {
                relativePath += Path.DirectorySeparatorChar;
                relativePath += absDirs[index];
            }

            if (relativePath.StartsWith("." + Path.DirectorySeparatorChar))
                relativePath = relativePath.Substring(2);

            return relativePath;
        }

        public static string GetWindowsPhysicalPath(string path)
        {
            StringBuilder builder = new StringBuilder(255);

            // names with long extension can cause the short name to be actually larger than
            // the long name.
            GetShortPathName(path, builder, builder.Capacity);

            // The short form reaches GetLongPathName, which then returns the on-disk casing of
            // each component.
            path = builder.ToString();
            uint result = GetLongPathName(path, builder, builder.Capacity);

            // A result below capacity is the copied length; a larger one is the buffer size
            // needed.
            if (result > 0 && result < builder.Capacity) 
            {
                //Success retrieved long file name
                builder[0] = char.ToLower(builder[0]);
                return builder.ToString(0, (int)result);
            }

            if (result > 0)
            {
                //Need more capacity in the buffer
                //specified in the result variable
                builder = new StringBuilder((int)result);
                // Retried with a buffer sized exactly to the reported requirement.
                result = GetLongPathName(path, builder, builder.Capacity);
                builder[0] = char.ToLower(builder[0]);
                return builder.ToString(0, (int)result);
            }

            //else may be bad filepath, try not to crash
            return null;
        }
    }
}
