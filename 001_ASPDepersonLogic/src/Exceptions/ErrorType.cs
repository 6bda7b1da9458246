namespace ASP.Deperson.Logic.Exceptions
{
    /// <summary>
    /// Hiba típusa, ebből képzi a middleware a válasz státuszkódját
    /// </summary>
    public enum ErrorType
    {
        /// <summary>
        /// A kliens hibája (400)
        /// </summary>
        ClientDependent,

        /// <summary>
        /// Nem található (404)
        /// </summary>
        NotFound,

        /// <summary>
        /// Üzleti hiba (500)
        /// </summary>
        BusinessError,

        /// <summary>
        /// Váratlan hiba (500)
        /// </summary>
        Unexpected,

        /// <summary>
        /// A middleware ezen a néven olvassa a kliens hibáját
        /// </summary>
        Invalid = ClientDependent
    }
}
