using System;

namespace ASP.Deperson.Logic.Exceptions
{
    /// <summary>
    /// Az alkalmazás saját hibája, hibakóddal és a kliensnek szóló üzenettel
    /// </summary>
    public class DepersonException : Exception
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="errorType">Hiba típus</param>
        /// <param name="errorCode">Hibakód</param>
        /// <param name="errorMessage">Hibaüzenet</param>
        public DepersonException(ErrorType errorType, string errorCode, string errorMessage)
            : base(errorMessage)
        {
            ErrorType = errorType;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Hiba típus
        /// </summary>
        public ErrorType ErrorType { get; }

        /// <summary>
        /// Hibakód
        /// </summary>
        public string ErrorCode { get; }

        /// <summary>
        /// Hibaüzenet
        /// </summary>
        public string ErrorMessage { get; }
    }
}
