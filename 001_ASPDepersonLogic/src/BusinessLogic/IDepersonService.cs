using System;
using System.IO;
using ASP.Deperson.Logic.Types;

namespace ASP.Deperson.Logic.BusinessLogic
{
    /// <summary>
    /// Deperszonalizációs szolgáltatás
    /// </summary>
    public interface IDepersonService
    {
        /// <summary>
        /// Eredeti érték deperszonalizálása
        /// </summary>
        /// <param name="dataSourceCode">Adatforrás kód</param>
        /// <param name="originalValueType">Eredeti érték típusa</param>
        /// <param name="originalValue">Eredeti érték</param>
        /// <param name="created">Új kód készült-e</param>
        /// <returns>Deperszonalizált érték</returns>
        string Deperson(string dataSourceCode, OriginalValueType originalValueType, string originalValue, out bool created);

        /// <summary>
        /// Deperszonalizált érték visszafejtése
        /// </summary>
        /// <param name="dataSourceCode">Adatforrás kód</param>
        /// <param name="depersonValue">Deperszonalizált érték</param>
        /// <returns>Eredeti érték</returns>
        string Reperson(string dataSourceCode, string depersonValue);

        /// <summary>
        /// CSV fájl megadott oszlopainak deperszonalizálása
        /// </summary>
        /// <param name="dataSourceCode">Adatforrás kód</param>
        /// <param name="input">Forrásfájl</param>
        /// <param name="fieldMaps">Deperszonalizálandó oszlopok</param>
        /// <param name="fileName">Eredmény fájl neve</param>
        /// <param name="output">Eredmény fájl</param>
        /// <param name="beforeWrite">Az eredmény írása előtt hívódik</param>
        void DepersonFile(string dataSourceCode, Stream input, FieldMap[] fieldMaps, string fileName, Stream output, Action<ResultFile> beforeWrite);

        /// <summary>
        /// CSV fájl megadott oszlopainak reperszonalizálása
        /// </summary>
        /// <param name="dataSourceCode">Adatforrás kód</param>
        /// <param name="input">Forrásfájl</param>
        /// <param name="columns">Reperszonalizálandó oszlopok</param>
        /// <param name="fileName">Eredmény fájl neve</param>
        /// <param name="output">Eredmény fájl</param>
        /// <param name="beforeWrite">Az eredmény írása előtt hívódik</param>
        void RepersonFile(string dataSourceCode, Stream input, string[] columns, string fileName, Stream output, Action<ResultFile> beforeWrite);

        /// <summary>
        /// Deperszonalizációs tábla exportja CSV fájlba
        /// </summary>
        /// <param name="fileName">Export fájl neve</param>
        /// <param name="output">Export fájl</param>
        /// <param name="beforeWrite">Az export írása előtt hívódik</param>
        /// <param name="dataSourceCode">Adatforrás kód, null esetén minden adatforrás</param>
        void Export(string fileName, Stream output, Action beforeWrite, string dataSourceCode);

        /// <summary>
        /// Export fájl betöltése a deperszonalizációs táblába
        /// </summary>
        /// <param name="input">Import fájl</param>
        /// <returns>Az import eredményéről szóló üzenet</returns>
        string Import(Stream input);
    }
}
