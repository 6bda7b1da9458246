/*
 * Holds the usage text that Install prints after a failed installation, and the switch mappings
 * that turn installation arguments into DBConnectionParameters configuration keys.
 */
using System.Collections.Generic;

namespace ASP.Deperson.App.Wireup
{
    public static class CommandLineArguments
    {
        public static string GetUsage()
        {
            var builder = new System.Text.StringBuilder();
            builder.AppendLine("Használat:");
            builder.AppendLine("Deperson.exe|./Deperson -install -dbtype=[Postgres|MSSql|MySql|SQLite|Oracle] [-host=...] [-port=...] [-user=...] [-password=...] [-servicename=...]");
            return builder.ToString();
        }


        /// <summary>
        /// The command-line configuration provider uses these for dashed switches, e.g. "-host=db1"
        /// becomes DBConnectionParameters:Host. An unmapped single-dash switch throws, and Install
        /// answers that with the usage text.
        /// </summary>
        public static IDictionary<string, string> SwitchMappings =
            new Dictionary<string, string>
            {
                { "-dbtype", "DBConnectionParameters:DbType" },
                { "-host", "DBConnectionParameters:Host" },
                { "-port", "DBConnectionParameters:Port" },
                { "-user", "DBConnectionParameters:User" },
                { "-password", "DBConnectionParameters:Password" },
                { "-servicename", "DBConnectionParameters:ServiceName" }
            };
    }
}
