/*
 * Turns an ExceptionTypes value into a DepersonException that carries the caller's ErrorType
 * unchanged, the enum's numeric value as a string id and a fixed Hungarian message for that case.
 * Messages with placeholders are filled from the params list through string.Format, so callers
 * must pass as many items as the message expects. Values without a case get id 9999 and a generic
 * unknown-error message.
 */
using ASP.Deperson.Logic.Exceptions;

namespace ASP.Deperson.Logic.Helpers
{
    /// <summary>
    /// Hibakezelő helper 
    /// </summary>
    public class ExceptionHelper
    {
        /// <summary>
        /// Exception objektumok létrehozása
        /// </summary>
        /// <param name="type">Hiba típus</param>
        /// <param name="exception">Exception típus</param>
        /// <param name="list">Részletezés</param>
        /// <returns>Depersonalization Exception objektummal.</returns>
        public static DepersonException CreateException(ErrorType type, ExceptionTypes exception, params object[] list)
        {
            // The id is the enum's integer value as text, e.g. a member with value 12 gives "12";
            // the default branch ignores it.
            string id = ((int)exception).ToString();
            switch (exception)
            {
                case ExceptionTypes.AppinditasAdatbeleres:
                    return new DepersonException(type, id, "Hiba az adatbázis elérésekor!");
                case ExceptionTypes.AppinditasHianyzoadatb:
                    return new DepersonException(type, id, "Hiányzó adatbázis, az adatbázis nem hozható létre!");
                case ExceptionTypes.DepersonHibasparam:
                    // list is passed as the whole argument array, so {0} takes list[0]. Extra
                    // items are ignored, and an empty list makes string.Format throw
                    // FormatException.
                    return new DepersonException(type, id, string.Format("Hiányzó/hibás paraméter ({0}). Deperszonalizáció nem lehetséges.", list));
                case ExceptionTypes.DepersonAdatformatum:
                    // Needs two items for {0} and {1}; with only one, string.Format throws
                    // FormatException.
                    return new DepersonException(type, id, string.Format("Nem megfelelő adatformátum ({0} - {1})", list));
                case ExceptionTypes.DepersonHibamenteskozben:
                    // Fixed-text cases ignore list, so any arguments passed to them are dropped.
                    return new DepersonException(type, id, "Hiba az adatmentés közben! Deperszonalizáció nem lehetséges.");
                case ExceptionTypes.RepersonHibasparam:
                    return new DepersonException(type, id, string.Format("Hiányzó/hibás paraméter ({0}). Reperszonalizáció nem lehetséges.", list));
                case ExceptionTypes.RepersonIsmeretlendepersonkod:
                    return new DepersonException(type, id, "Ismeretlen deperszonalizált kód!");
                case ExceptionTypes.DepersonFileHibasparam:
                    // The text matches DepersonHibasparam, but the id differs, which is the only
                    // way to tell the file-based case apart.
                    return new DepersonException(type, id, string.Format("Hiányzó/hibás paraméter ({0}). Deperszonalizáció nem lehetséges.", list));
                case ExceptionTypes.DepersonFileHibasforrasfajl:
                    return new DepersonException(type, id, "Hibás forrásfájl! A deperszonalizáció nem lehetséges.");
                case ExceptionTypes.DepersonFileElteromezodef:
                    return new DepersonException(type, id, "Eltérő meződefiníció! A deperszonalizáció nem lehetséges.");
                case ExceptionTypes.DepersonFileAdatformatum:
                    return new DepersonException(type, id, "Nem megfelelő adatformátum!");
                case ExceptionTypes.DepersonFileHibamenteskozben:
                    return new DepersonException(type, id, "Hiba az adatmentés közben! Deperszonalizáció nem lehetséges.");
                case ExceptionTypes.RepersonFileHibasparam:
                    return new DepersonException(type, id, string.Format("Hiányzó/hibás paraméter ({0}). Reperszonalizáció nem lehetséges.", list));
                case ExceptionTypes.RepersonFileHibasforrasfajl:
                    return new DepersonException(type, id, "Hibás forrásfájl! A reperszonalizáció nem lehetséges.");
                case ExceptionTypes.RepersonFileElteromezodef:
                    return new DepersonException(type, id, "Eltérő meződefiníció! A reperszonalizáció nem lehetséges.");
                case ExceptionTypes.ExportHibasparam:
                    return new DepersonException(type, id, string.Format("Hiányzó/hibás paraméter ({0}). Export nem lehetséges.", list));
                case ExceptionTypes.ExportHibaexportfajlletrehozasanal:
                    return new DepersonException(type, id, "Hiba az export fájl létrehozásánál! Export nem lehetséges.");
                case ExceptionTypes.ImportHibasparam:
                    return new DepersonException(type, id, string.Format("Hiányzó/hibás paraméter ({0}). Import nem lehetséges.", list));
                case ExceptionTypes.ImportHibasimportfajl:
                    return new DepersonException(type, id, "Hibás import fájl! Import nem lehetséges.");
                case ExceptionTypes.DepersonFileHibasOszlopszam:
                    // {0} is the row number, e.g. list { 5 } reports that row 5's column count
                    // differs from the header's.
                    return new DepersonException(type, id, string.Format("A {0}. sorban található oszlopok száma nem egyezik meg a fejlécben található oszlopok számával!", list));
                case ExceptionTypes.RepersonFileHibasOszlopszam:
                    // The text is identical to the depersonalization variant; only the id differs.
                    return new DepersonException(type, id, string.Format("A {0}. sorban található oszlopok száma nem egyezik meg a fejlécben található oszlopok számával!", list));
                default:
                    // Any value without a case, including an integer cast to the enum with no
                    // named member, ends here with the fixed id 9999 instead of its own number.
                    return new DepersonException(type, "9999", "Ismeretlen Hiba");
            }
        }
    }
}
