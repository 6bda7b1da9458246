using ASP.Deperson.Logic.Types;

namespace ASP.Deperson.Logic.BusinessLogic
{
    /// <summary>
    /// Deperszonalizálandó oszlop és az adatainak típusa
    /// </summary>
    public class FieldMap
    {
        /// <summary>
        /// Oszlop neve a fejlécben
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// Az oszlop adatainak típusa
        /// </summary>
        public OriginalValueType OriginalValueType { get; set; }
    }
}
