using System;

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
            // too; backslashes in the base directory become forward slashes to match.
            path = path.Replace("./", AppDomain.CurrentDomain.BaseDirectory.Replace("\\", "/"));

            return path;
        }
    }
}
