namespace ASP.Deperson.Logic.BusinessLogic
{
    /// <summary>
    /// CSV fájlok beállításai
    /// </summary>
    public class FileSettings
    {
        /// <summary>
        /// Mezőelválasztó karakter
        /// </summary>
        public char Separator { get; set; }
    }
}
