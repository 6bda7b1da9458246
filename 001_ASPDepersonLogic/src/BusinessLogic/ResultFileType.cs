namespace ASP.Deperson.Logic.BusinessLogic
{
    /// <summary>
    /// Az eredmény fájl fajtája
    /// </summary>
    public enum ResultFileType
    {
        /// <summary>
        /// Érvényes CSV fájl adatsorokkal
        /// </summary>
        ValidCsvFileWithResultRows,

        /// <summary>
        /// Érvényes CSV fájl, de csak fejléccel
        /// </summary>
        ValidCsvFileWithoutResultRows
    }
}
