/*
 * Maps personal values to codes and back, one table of value/code pairs kept per data source. It
 * does this for single values, for chosen columns of CSV files, and for export and import of the
 * whole table. Every database call goes through the DbContext session. Deperson, DepersonFile and
 * Import run their writes through InTransaction, so a failing call saves none of its pairs. The
 * file operations first build the whole result in a StringBuilder and then call WriteResult, so
 * the caller's beforeWrite callback runs only once the whole input has been handled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ASP.Deperson.Logic.DataAccess;
using ASP.Deperson.Logic.DomainModel;
using ASP.Deperson.Logic.Exceptions;
using ASP.Deperson.Logic.Helpers;
using ASP.Deperson.Logic.Types;
using Microsoft.Extensions.Options;
using NHibernate;
using Serilog;

namespace ASP.Deperson.Logic.BusinessLogic
{
    /// <summary>
    /// Deperszonalizációs szolgáltatás: az adatforrásonkénti érték-kód párokat a DepersonTable
    /// táblában tartja.
    /// </summary>
    public class DepersonService : IDepersonService
    {
        /// <summary>
        /// Az export fájl fejléce, {0} a mezőelválasztó
        /// </summary>
        private const string ExportHeader = "DataSourceCode{0}OriginalValueType{0}OriginalValue{0}DepersonValue";

        /// <summary>
        /// Export ends lines with CRLF, whatever the platform. File conversion instead keeps the
        /// line break that was read from the input.
        /// </summary>
        private const string ExportNewLine = "\r\n";

        /// <summary>
        /// Gives the ISession that every query and every transaction in this class uses.
        /// </summary>
        private readonly DbContext _dbContext;
        /// <summary>
        /// Supplies the single separator character that ReadCsv splits on and that all output is
        /// joined with.
        /// </summary>
        private readonly FileSettings _fileSettings;
        /// <summary>
        /// Holds one regex pattern and salt for each configured value type; GetTypeInfo searches
        /// this list.
        /// </summary>
        private readonly List<DepersonTypeInfo> _depersonTypes;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="dbContext">Adatbázis környezet</param>
        /// <param name="fileSettings">CSV fájlok beállításai</param>
        /// <param name="depersonTypes">Típusonkénti szabályok és Salt értékek</param>
        public DepersonService(DbContext dbContext, IOptions<FileSettings> fileSettings, IOptions<List<DepersonTypeInfo>> depersonTypes)
        {
            _dbContext = dbContext;
            _fileSettings = fileSettings.Value;
            _depersonTypes = depersonTypes.Value;
        }

        /// <summary>
        /// Each access goes through the DbContext, so the lookups and saves of one call share the
        /// session that InTransaction's transaction runs on.
        /// </summary>
        private ISession Session => _dbContext.Session;

        /// <inheritdoc />
        public string Deperson(string dataSourceCode, OriginalValueType originalValueType, string originalValue, out bool created)
        {
            // The type is checked before the value, so an unconfigured type is reported as a bad
            // parameter even when the value is also empty.
            var typeInfo = GetTypeInfo(originalValueType, ExceptionTypes.DepersonHibasparam);

            if (string.IsNullOrEmpty(originalValue))
            {
                throw ExceptionHelper.CreateException(ErrorType.ClientDependent, ExceptionTypes.DepersonHibasparam, "originalValue");
            }

            // Regex.IsMatch succeeds on a match anywhere in the value, unless the configured
            // pattern anchors itself with ^ and $.
            if (!Regex.IsMatch(originalValue, typeInfo.RegexString))
            {
                throw ExceptionHelper.CreateException(ErrorType.ClientDependent, ExceptionTypes.DepersonAdatformatum, originalValue, originalValueType);
            }

            var isNew = false;
            // The hash is computed before the lookup. When the pair already exists, its stored
            // code is returned and the new hash is dropped. The lambda writes a local variable
            // because an out parameter cannot be captured in a lambda.
            var pair = InTransaction(ExceptionTypes.DepersonHibamenteskozben,
                () => GetOrAddPair(dataSourceCode, originalValueType, originalValue, CreateDepersonValue(typeInfo, originalValue), out isNew));

            created = isNew;
            return pair.DepersonValue;
        }

        /// <inheritdoc />
        public string Reperson(string dataSourceCode, string depersonValue)
        {
            return FindOriginalValue(dataSourceCode, depersonValue);
        }

        /// <inheritdoc />
        public void DepersonFile(string dataSourceCode, Stream input, FieldMap[] fieldMaps, string fileName, Stream output, Action<ResultFile> beforeWrite)
        {
            // Every field map's type is resolved before the input is read, so an unconfigured type
            // fails before any rows are processed; typeInfos has the same order as fieldMaps.
            var typeInfos = fieldMaps
                .Select(x => GetTypeInfo(x.OriginalValueType, ExceptionTypes.DepersonFileHibasparam))
                .ToArray();

            var content = new StringBuilder();

            // A fájl minden sora egy tranzakcióban kerül mentésre, hibás fájlból semmi sem marad meg.
            var resultFile = InTransaction(ExceptionTypes.DepersonFileHibamenteskozben,
                () => ConvertFile(input, fieldMaps.Select(x => x.FieldName).ToArray(), fileName, content,
                    ExceptionTypes.DepersonFileHibasforrasfajl, ExceptionTypes.DepersonFileElteromezodef, ExceptionTypes.DepersonFileHibasOszlopszam,
                    (i, value) =>
                    {
                        // i is the position in the fieldMaps list, not in the header, so each cell
                        // is checked against the type of its own field map.
                        if (!Regex.IsMatch(value, typeInfos[i].RegexString))
                        {
                            throw ExceptionHelper.CreateException(ErrorType.ClientDependent, ExceptionTypes.DepersonFileAdatformatum);
                        }

                        // The created flag is dropped, because file conversion reports no count of
                        // new pairs.
                        return GetOrAddPair(dataSourceCode, typeInfos[i].OriginalType, value, CreateDepersonValue(typeInfos[i], value), out _).DepersonValue;
                    }));

            // beforeWrite gets the file name and type only after the transaction has committed; a
            // failure before this point leaves output untouched.
            WriteResult(content.ToString(), output, () => beforeWrite(resultFile));
        }

        /// <inheritdoc />
        public void RepersonFile(string dataSourceCode, Stream input, string[] columns, string fileName, Stream output, Action<ResultFile> beforeWrite)
        {
            var content = new StringBuilder();

            // No transaction is opened here, because this path only reads. An unknown code throws
            // NotFound from FindOriginalValue before anything is written.
            var resultFile = ConvertFile(input, columns, fileName, content,
                ExceptionTypes.RepersonFileHibasforrasfajl, ExceptionTypes.RepersonFileElteromezodef, ExceptionTypes.RepersonFileHibasOszlopszam,
                (i, value) => FindOriginalValue(dataSourceCode, value));

            WriteResult(content.ToString(), output, () => beforeWrite(resultFile));
        }

        /// <inheritdoc />
        public void Export(string fileName, Stream output, Action beforeWrite, string dataSourceCode)
        {
            // The query is deferred: the optional filter below is added to it before it runs.
            var pairs = Session.Query<DepersonTableEntity>();

            if (dataSourceCode != null)
            {
                // When a source code is given, it must already exist. An unknown code is a client
                // error rather than an empty export; null exports every source.
                if (!Session.Query<DepersonDataSourceEntity>().Any(x => x.Code == dataSourceCode))
                {
                    throw ExceptionHelper.CreateException(ErrorType.ClientDependent, ExceptionTypes.ExportHibasparam, dataSourceCode);
                }

                pairs = pairs.Where(x => x.DataSource.Code == dataSourceCode);
            }

            try
            {
                // With ';' as the separator, the first line is
                // "DataSourceCode;OriginalValueType;OriginalValue;DepersonValue", which Import
                // compares against exactly.
                var content = new StringBuilder(string.Format(ExportHeader, _fileSettings.Separator)).Append(ExportNewLine);

                // Pairs are ordered by id and loaded in full before any text is built.
                foreach (var pair in pairs.OrderBy(x => x.EntityId).ToList())
                {
                    // string.Join writes the enum by name, for example "Email", which Import reads
                    // back with Enum.TryParse.
                    content.Append(string.Join(_fileSettings.Separator, pair.DataSource.Code, pair.OriginalValueType, pair.OriginalValue, pair.DepersonValue))
                        .Append(ExportNewLine);
                }

                // Because this runs inside the try, an exception from beforeWrite or from the
                // output stream is also logged and turned into error 6002.
                WriteResult(content.ToString(), output, beforeWrite);
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                throw ExceptionHelper.CreateException(ErrorType.BusinessError, ExceptionTypes.ExportHibaexportfajlletrehozasanal);
            }
        }

        /// <inheritdoc />
        public string Import(Stream input)
        {
            // ReadCsv throws on an empty file, so lines[0] exists here.
            var lines = ReadCsv(input, ExceptionTypes.ImportHibasparam, out _);

            // The header cells are joined again and compared as a whole, so any extra, missing,
            // renamed or reordered column rejects the file.
            if (string.Join(_fileSettings.Separator, lines[0]) != string.Format(ExportHeader, _fileSettings.Separator))
            {
                throw ExceptionHelper.CreateException(ErrorType.ClientDependent, ExceptionTypes.ImportHibasimportfajl);
            }

            // All rows share one transaction. A bad row's DepersonException passes through
            // InTransaction unchanged, and nothing is committed.
            var added = InTransaction(ExceptionTypes.ImportHibasimportfajl, () =>
            {
                var count = 0;

                foreach (var cells in lines.Skip(1))
                {
                    // Enum.TryParse also accepts numbers, so "5" reads as Email and "7" gives an
                    // undefined value, which IsDefined rejects; names are matched
                    // case-insensitively.
                    if (cells.Length != 4
                        || !Enum.TryParse(cells[1], true, out OriginalValueType originalValueType)
                        || !Enum.IsDefined(typeof(OriginalValueType), originalValueType)
                        || cells.Any(string.IsNullOrEmpty))
                    {
                        throw ExceptionHelper.CreateException(ErrorType.ClientDependent, ExceptionTypes.ImportHibasimportfajl);
                    }

                    // A pair with the same source, type and original value keeps its stored code,
                    // and cells[3] is ignored for it; no type regex is applied on import.
                    GetOrAddPair(cells[0], originalValueType, cells[2], cells[3], out bool created);

                    if (created)
                    {
                        count++;
                    }
                }

                return count;
            });

            return string.Format("Az import sikeresen befejeződött, {0} új rekord került mentésre.", added);
        }

        /// <summary>
        /// A típushoz tartozó szabály és Salt; beállítás nélküli típus hibás paraméter.
        /// </summary>
        private DepersonTypeInfo GetTypeInfo(OriginalValueType originalValueType, ExceptionTypes invalidParameter)
        {
            // When a type appears more than once in the configuration, the first entry is used.
            return _depersonTypes.FirstOrDefault(x => x.OriginalType == originalValueType)
                ?? throw ExceptionHelper.CreateException(ErrorType.ClientDependent, invalidParameter, originalValueType);
        }

        private static string CreateDepersonValue(DepersonTypeInfo typeInfo, string originalValue)
        {
            // The salt is put before the value, so the text passed to HashHelper depends on both
            // the type's salt and the value.
            return HashHelper.CreateHash(typeInfo.Salt + originalValue);
        }

        /// <summary>
        /// Az adatforrásban már tárolt pár, vagy új pár mentése (az adatforrás első használatkor jön létre).
        /// </summary>
        private DepersonTableEntity GetOrAddPair(string dataSourceCode, OriginalValueType originalValueType, string originalValue, string depersonValue, out bool created)
        {
            // Pairs are looked up by data source code, type and original value; the code is not
            // part of the key.
            var pair = Session.Query<DepersonTableEntity>()
                .FirstOrDefault(x => x.DataSource.Code == dataSourceCode
                    && x.OriginalValueType == originalValueType
                    && x.OriginalValue == originalValue);

            created = pair == null;

            if (created)
            {
                // A data source row is made the first time its code is used, within the caller's
                // transaction.
                var dataSource = Session.Query<DepersonDataSourceEntity>().FirstOrDefault(x => x.Code == dataSourceCode);

                if (dataSource == null)
                {
                    dataSource = new DepersonDataSourceEntity { Code = dataSourceCode };
                    Session.Save(dataSource);
                }

                pair = new DepersonTableEntity
                {
                    DataSource = dataSource,
                    OriginalValueType = originalValueType,
                    OriginalValue = originalValue,
                    DepersonValue = depersonValue
                };
                Session.Save(pair);
            }

            return pair;
        }

        private string FindOriginalValue(string dataSourceCode, string depersonValue)
        {
            // The lookup is limited to the given data source, so a code stored under another
            // source is not found.
            var pair = Session.Query<DepersonTableEntity>()
                .FirstOrDefault(x => x.DataSource.Code == dataSourceCode && x.DepersonValue == depersonValue);

            if (pair == null)
            {
                // A NotFound error, which the middleware turns into a 404.
                throw ExceptionHelper.CreateException(ErrorType.NotFound, ExceptionTypes.RepersonIsmeretlendepersonkod);
            }

            return pair.OriginalValue;
        }

        /// <summary>
        /// A munkát egy tranzakcióban futtatja; a DepersonException változatlanul megy tovább,
        /// minden más hiba mentési hibaként.
        /// </summary>
        private T InTransaction<T>(ExceptionTypes saveError, Func<T> work)
        {
            // Commit is called only after work returns; on an exception the transaction is
            // disposed without a commit, and NHibernate rolls it back.
            using (var transaction = Session.BeginTransaction())
            {
                try
                {
                    var result = work();
                    transaction.Commit();
                    return result;
                }
                catch (Exception ex) when (!(ex is DepersonException))
                {
                    // Failures that are not a DepersonException are logged in full, but the caller
                    // gets only the generic save error code.
                    Log.Error(ex.ToString());
                    throw ExceptionHelper.CreateException(ErrorType.BusinessError, saveError);
                }
            }
        }

        /// <summary>
        /// CSV sorok beolvasása mezőkre bontva; az első sor a fejléc. Üres vagy olvashatatlan
        /// fájl esetén a megadott hibát dobja.
        /// </summary>
        private List<string[]> ReadCsv(Stream input, ExceptionTypes sourceError, out string newLine)
        {
            var lines = new List<string[]>();
            // CustomReadLine fills in the line break it meets. If it stays null,
            // content.Append(null) adds nothing between lines.
            newLine = null;

            try
            {
                // The BOM is detected and removed, and leaveOpen is true, so the caller's stream
                // is not closed.
                using (var reader = new StreamReader(input, Encoding.UTF8, true, 1024, true))
                {
                    string line;
                    while ((line = StringExtensions.CustomReadLine(reader, ref newLine)) != null)
                    {
                        // A plain character split with no quote handling: every separator
                        // character starts a new cell.
                        lines.Add(line.Split(_fileSettings.Separator));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                // A read failure is treated the same as an empty file and gives the caller's
                // source error.
                lines.Clear();
            }

            if (lines.Count == 0)
            {
                throw ExceptionHelper.CreateException(ErrorType.ClientDependent, sourceError, "payload");
            }

            return lines;
        }

        /// <summary>
        /// A CSV fájl megnevezett oszlopainak értékeit a convert függvénnyel cseréli, a többi
        /// oszlop és a sortörés változatlan marad. Minden ellenőrzés az eredmény írása előtt fut.
        /// </summary>
        private ResultFile ConvertFile(Stream input, string[] columnNames, string fileName, StringBuilder content,
            ExceptionTypes sourceError, ExceptionTypes fieldError, ExceptionTypes columnCountError, Func<int, string, string> convert)
        {
            var lines = ReadCsv(input, sourceError, out var newLine);
            var header = lines[0];
            // Array.IndexOf returns -1 for a missing name, and the first position when a header
            // name occurs twice.
            var indexes = columnNames.Select(x => Array.IndexOf(header, x)).ToArray();

            // Missing columns reject the file before any row is converted; an empty name list
            // copies the file unchanged.
            if (indexes.Contains(-1))
            {
                throw ExceptionHelper.CreateException(ErrorType.ClientDependent, fieldError);
            }

            for (var row = 0; row < lines.Count; row++)
            {
                var cells = lines[row];

                if (row > 0)
                {
                    // The error carries a 1-based line number: row 2, the third line read, is
                    // reported as 3.
                    if (cells.Length != header.Length)
                    {
                        throw ExceptionHelper.CreateException(ErrorType.ClientDependent, columnCountError, row + 1);
                    }

                    for (var i = 0; i < indexes.Length; i++)
                    {
                        // Cells are replaced in place; i is the position in columnNames, so
                        // callers can index arrays that run parallel to it.
                        cells[indexes[i]] = convert(i, cells[indexes[i]]);
                    }
                }

                // Row 0, the header, is written unchanged. Every line, including the last one, is
                // followed by the input's line break.
                content.Append(string.Join(_fileSettings.Separator, cells)).Append(newLine);
            }

            // One line means only a header was read; ResultFileType records that.
            return new ResultFile
            {
                FileName = fileName,
                ResultFileType = lines.Count > 1 ? ResultFileType.ValidCsvFileWithResultRows : ResultFileType.ValidCsvFileWithoutResultRows
            };
        }

        /// <summary>
        /// Az írás előtti visszahívás után az eredmény kiírása.
        /// </summary>
        private static void WriteResult(string content, Stream output, Action beforeWrite)
        {
            // beforeWrite runs first, so the caller can set response headers before any body bytes
            // are written.
            beforeWrite();

            // Written as UTF-8 without a BOM.
            var bytes = new UTF8Encoding(false).GetBytes(content);
            output.Write(bytes, 0, bytes.Length);
        }
    }
}
