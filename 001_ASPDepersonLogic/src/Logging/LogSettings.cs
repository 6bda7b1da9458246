namespace ASP.Deperson.Logic.Logging
{
    /// <summary>
    /// Group logging név
    /// </summary>
    public class LogSettings
    {
        /// <summary>
        /// Appinditás
        /// </summary>
        public string ApplogPath { get; set; }

        /// <summary>
        /// Repersonalizalt trafffic log
        /// </summary>
        public string TrafficlogPath { get; set; }

        /// <summary>
        /// Debug
        /// </summary>
        public bool Debug { get; set; }

    }
}
