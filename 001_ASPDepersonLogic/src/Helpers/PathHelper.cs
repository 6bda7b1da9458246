using System;
using System.Text.RegularExpressions;

namespace ASP.Deperson.Logic.Helpers
{
    /// <summary>
    /// Relativ elérési utak abszulúttá alakításához
    /// </summary>
    public static class PathHelper
    {
        /// <summary>
        /// Relatív útvonal esetén, az abszolút útvonal megadásához
        /// </summary>
        /// <param name="path">relativ elérési út</param>
        /// <returns>absolut elérési út</returns>
        public static string ResolvePath(string path)
        {
            // Every "./" in the string is replaced, not only a leading one, so "a/./b" changes
            // too; a "../" (or a chain of them) keeps its parent steps after the base directory.
            // Backslashes in the base directory become forward slashes to match.
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory.Replace("\\", "/");
            path = Regex.Replace(path, @"(?<!\.|\.\./)\.?\./", m => baseDirectory + (m.Length == 3 ? m.Value : ""));

            return path;
        }
    }
}
