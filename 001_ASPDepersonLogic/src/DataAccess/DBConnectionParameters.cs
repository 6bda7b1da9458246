using ASP.Deperson.Logic.Exceptions;
using ASP.Deperson.Logic.Helpers;

namespace ASP.Deperson.Logic.DataAccess
{
    /// <summary>
    /// Adatbáziskapcsolat paraméterei
    /// </summary>
    public class DBConnectionParameters
    {
        /// <summary>
        /// Adatbázis típus
        /// </summary>
        public CustomDbType DbType { get; set; }

        /// <summary>
        /// Csatlakozási hoszt
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Csatlakozási port
        /// </summary>
        public string Port { get; set; }

        /// <summary>
        /// Felhasználó név
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// Jelszó
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Oracle szerviz név
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>
        /// MySql és Postgres adatbázis neve
        /// </summary>
        public string Database { get; set; }
    }
}
