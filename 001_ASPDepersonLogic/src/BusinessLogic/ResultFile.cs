namespace ASP.Deperson.Logic.BusinessLogic
{
    /// <summary>
    /// Az eredmény fájl adatai, amelyeket a válasz fejlécei kapnak meg az írás előtt
    /// </summary>
    public class ResultFile
    {
        /// <summary>
        /// Fájl neve
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Az eredmény fájl fajtája
        /// </summary>
        public ResultFileType ResultFileType { get; set; }
    }
}
