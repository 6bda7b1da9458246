/*
 * Gives each error its numeric code, which ExceptionHelper turns into the string ErrorCode, for
 * example "6001". Codes are grouped by thousands: 1xxx for startup, then deperson, reperson,
 * deperson file, reperson file, export and import.
 */
namespace ASP.Deperson.Logic.Exceptions
{
    /// <summary>
    /// Hibák fajtái; a számérték a kliensnek küldött hibakód, funkciónként csoportosítva
    /// </summary>
    public enum ExceptionTypes
    {
        AppinditasAdatbeleres = 1001,
        AppinditasHianyzoadatb = 1002,

        DepersonHibasparam = 2001,
        DepersonAdatformatum = 2002,
        DepersonHibamenteskozben = 2003,

        RepersonHibasparam = 3001,
        RepersonIsmeretlendepersonkod = 3002,

        DepersonFileHibasparam = 4001,
        DepersonFileHibasforrasfajl = 4002,
        DepersonFileElteromezodef = 4003,
        DepersonFileAdatformatum = 4004,
        DepersonFileHibamenteskozben = 4005,
        DepersonFileHibasOszlopszam = 4006,

        RepersonFileHibasparam = 5001,
        RepersonFileHibasforrasfajl = 5002,
        RepersonFileElteromezodef = 5003,
        RepersonFileHibasOszlopszam = 5004,

        ExportHibasparam = 6001,
        ExportHibaexportfajlletrehozasanal = 6002,

        ImportHibasparam = 7001,
        ImportHibasimportfajl = 7002,

        // A controller ezeken a neveken használja a hibás paraméter hibákat
        Deperson_InvalidParameter = DepersonHibasparam,
        /// <summary>
        /// The alias members share the numeric value of the members they name, so either name
        /// yields the same code. For an enum value with two names, .NET does not define which name
        /// ToString returns.
        /// </summary>
        Reperson_InvalidParameter = RepersonHibasparam,
        DepersonFile_InvalidParameter = DepersonFileHibasparam,
        RepersonFile_InvalidParameter = RepersonFileHibasparam,
        Export_InvalidParameter = ExportHibasparam
    }
}
