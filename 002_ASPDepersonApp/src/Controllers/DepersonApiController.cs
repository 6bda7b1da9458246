/*
 * Exposes HTTP endpoints that deperson single values and CSV uploads, reverse both, export and
 * import the deperson-reperson table, and report the assembly version. Each action checks its
 * route and query arguments, throwing client-dependent exceptions built by ExceptionHelper that
 * name the missing argument. It then hands the work to the injected IDepersonService. The file
 * endpoints pass the raw request and response body streams to the service, along with a callback
 * that sets headers and status whenever the service invokes it. The two filter overrides wrap
 * every action and write traffic logs that leave out the personal values.
 */
using System;
using System.Collections.Generic;
using ASP.Deperson.App.Helpers;
using ASP.Deperson.App.Dto;
using ASP.Deperson.App.Swagger;
using ASP.Deperson.Logic.BusinessLogic;
using ASP.Deperson.Logic.Exceptions;
using ASP.Deperson.Logic.Helpers;
using ASP.Deperson.Logic.Logging;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ASP.Deperson.App.Controllers
{
    /// <summary>
    /// Every action route below is appended to this prefix, so the first action answers POST
    /// api/v1/deperson/{dataSourceCode}.
    /// </summary>
    [Route("api/v1")]
    public class DepersonApiController : Controller
    {
        /// <summary>
        /// All deperson, reperson, file, export and import work happens in this service; the
        /// controller only parses arguments and shapes responses.
        /// </summary>
        private readonly IDepersonService _depersonService;
        /// <summary>
        /// Used only when serializing objects for the traffic log in the two filter overrides, so
        /// logged bodies use camel-case names such as originalValueType.
        /// </summary>
        readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };
        
        public DepersonApiController(IDepersonService depersonService)
        {
            _depersonService = depersonService;
        }

        /// <summary>
        /// Deperson the value
        /// </summary>
        /// <param name="value">Deperson value properties</param>
        /// <param name="dataSourceCode">Data source code.</param>
        /// <returns>Deperson response</returns>
        /// <response code="200">OK</response>
        /// <response code="201">Created</response>
        /// <response code="400">Bad Request</response>
        /// <response code="500">Internal Server Error</response>
        [HttpPost("deperson/{dataSourceCode}")]
        [SwaggerConsumes("application/json")]
        [SwaggerProduces("application/json")]
        [ProducesResponseType(typeof(DepersonResponseDto), 200)]
        [ProducesResponseType(typeof(DepersonResponseDto), 201)]
        [ProducesResponseType(typeof(ErrorDto), 400)]
        [ProducesResponseType(typeof(ErrorDto), 500)]
        [RequiredParameters("*")]
        public DepersonResponseDto Deperson([FromBody]DepersonDto value, string dataSourceCode)
        {
            // Checked before the type is parsed or the service is called, so a missing code is
            // reported ahead of any other problem.
            if (string.IsNullOrEmpty(dataSourceCode))
            {
                throw ExceptionHelper.CreateException(ErrorType.ClientDependent, ExceptionTypes.Deperson_InvalidParameter, "dataSourceCode");
            }
    
            // The type string is parsed first and fails with a client error if it is unknown; the
            // service's out flag then decides the status code.
            var depersonValue = _depersonService.Deperson(dataSourceCode,
                ParseOriginalValueType(value.OriginalValueType), value.OriginalValue, out bool ccnToken);

            // The returned DTO becomes an object result with no status of its own, so this value
            // is the one sent: 201 when ccnToken is true, otherwise 200.
            Response.StatusCode = ccnToken ? 201 : 200;
            var response = new DepersonResponseDto
            {
                DepersonValue = depersonValue
            };

            Response.Headers.Add("Content-Type", "application/json");

            return response;
        }

        /// <summary>
        /// Reperson the value
        /// </summary>
        /// <param name="dataSourceCode">Data source code.</param>
        /// <param name="depersonValue">Depersoned value</param>
        /// <returns>Reperson response</returns>
        /// <response code="200">OK</response>
        /// <response code="400">Bad Request</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet("reperson/{dataSourceCode}/{depersonValue}")]
        [SwaggerProduces("application/json")]
        [ProducesResponseType(typeof(RepersonResponseDto), 200)]
        [ProducesResponseType(typeof(ErrorDto), 400)]
        [ProducesResponseType(typeof(ErrorDto), 404)]
        [ProducesResponseType(typeof(ErrorDto), 500)]
        [RequiredParameters("*")]
        public RepersonResponseDto Reperson(string dataSourceCode, string depersonValue)
        {
            // Both route segments are checked in order, and the first empty one is the parameter
            // named in the error.
            if (string.IsNullOrEmpty(dataSourceCode))
            {
                throw ExceptionHelper.CreateException(ErrorType.ClientDependent, ExceptionTypes.Reperson_InvalidParameter, "dataSourceCode");
            }

            if (string.IsNullOrEmpty(depersonValue))
            {
                throw ExceptionHelper.CreateException(ErrorType.ClientDependent, ExceptionTypes.Reperson_InvalidParameter, "depersonValue");
            }

            // The depersoned value from the URL is mapped back to its original value under the
            // given data source.
            var originalValue = _depersonService.Reperson(dataSourceCode, depersonValue);
            
            var response = new RepersonResponseDto
            {
                OriginalValue = originalValue
            };

            Response.Headers.Add("Content-Type", "application/json");

            return response;
        }

        /// <summary>
        /// Deperson CSV file
        /// </summary>
        /// <param name="dataSourceCode">Data source code.</param>
        /// <param name="fieldMapping">Column names to deperson, e.g. '100|ip_address,5|email'</param>
        /// <param name="fileName">CSV file name, which is added in Content-Disposition response header</param>
        /// <returns>Returns depersoned CSV file</returns>
        /// <response code="200">OK</response>
        /// <response code="400">Bad Request</response>
        /// <response code="500">Internal Server Error</response>
        [HttpPost("depersonfile/{dataSourceCode}")]
        [SwaggerConsumes("text/csv")]
        [SwaggerProduces("text/csv")]
        [BinaryPayload]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(ErrorDto), 400)]
        [ProducesResponseType(typeof(ErrorDto), 500)]
        [RequiredParameters("*")]
        [DisableRequestSizeLimit]
        public void DepersonFile(string dataSourceCode,
            [FromQuery] string fieldMapping, [FromQuery] string fileName)
        {
            // The three checks run in this order, so when several arguments are missing only the
            // first one, dataSourceCode, is reported.
            if (string.IsNullOrEmpty(dataSourceCode))
            {
                throw ExceptionHelper.CreateException(ErrorType.ClientDependent, ExceptionTypes.DepersonFile_InvalidParameter, "dataSourceCode");
            }

            if (string.IsNullOrEmpty(fieldMapping))
            {
                throw ExceptionHelper.CreateException(ErrorType.ClientDependent, ExceptionTypes.DepersonFile_InvalidParameter, "fieldMapping");
            }

            if (string.IsNullOrEmpty(fileName))
            {
                throw ExceptionHelper.CreateException(ErrorType.ClientDependent, ExceptionTypes.DepersonFile_InvalidParameter, "fileName");
            }

            var fieldMaps = new List<FieldMap>();

            // Empty entries are kept, so a trailing comma is rejected: "5|email," splits into
            // "5|email" and "", and "" yields one part, which fails the check below.
            var columns = fieldMapping.Split(',');

            foreach (var col in columns)
            {
                // Each entry is expected to be "type|column", as in "100|ip_address", which gives
                // the parts "100" and "ip_address".
                var split = col.Split('|');

                // Entries with no '|' or with more than one, such as "a|b|c" with three parts,
                // reject the whole mapping.
                if (split.Length != 2)
                {
                    throw ExceptionHelper.CreateException(ErrorType.ClientDependent, ExceptionTypes.DepersonFile_InvalidParameter, "fieldMapping");
                }

                // The column name is the second part and the value type is the first; the maps
                // keep the order given in the query string.
                fieldMaps.Add(new FieldMap
                {
                    FieldName = split[1],
                    OriginalValueType = ParseOriginalValueType(split[0])
                });
            }

            // The service reads the CSV from the request body and writes its result to the
            // response body; the callback receives the result's file name and type.
            _depersonService.DepersonFile(dataSourceCode, Request.Body, fieldMaps.ToArray(),
                fileName, Response.Body, fr =>
                {
                    Response.Headers.Add("Content-Type", "text/csv");
                    // The attachment name comes from the service result fr.FileName, not directly
                    // from the fileName argument.
                    Response.Headers.Add("Content-Disposition", new ContentDispositionHeaderValue("attachment") { FileName = fr.FileName }.ToString());

                    // Only a valid CSV that has result rows gives 200; every other result type is
                    // sent as 400 while the body is still streamed.
                    Response.StatusCode = fr.ResultFileType == ResultFileType.ValidCsvFileWithResultRows ? 200 : 400;
                });
        }
        /// <summary>
        /// Reperson CSV file
        /// </summary>
        /// <param name="dataSourceCode">Data source code.</param>
        /// <param name="fieldMapping">Comma separated column names to reperson, e.g. 'ip_address,email'</param>
        /// <param name="fileName">CSV file name, which is added in Content-Disposition response header</param>
        /// <returns>Returns repersoned CSV file</returns>
        /// <response code="200">OK</response>
        /// <response code="400">Bad Request</response>
        /// <response code="500">Internal Server Error</response>
        [HttpPost("repersonfile/{dataSourceCode}")]
        [SwaggerConsumes("text/csv")]
        [SwaggerProduces("text/csv")]
        [BinaryPayload]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(ErrorDto), 400)]
        [ProducesResponseType(typeof(ErrorDto), 500)]
        [RequiredParameters("*")]
        [DisableRequestSizeLimit]
        public void RepersonFile(string dataSourceCode,  [FromQuery] string fieldMapping, [FromQuery] string fileName)
        {
            if (string.IsNullOrEmpty(dataSourceCode))
            {
                throw ExceptionHelper.CreateException(ErrorType.ClientDependent, ExceptionTypes.RepersonFile_InvalidParameter, "dataSourceCode");
            }

            if (string.IsNullOrEmpty(fieldMapping))
            {
                throw ExceptionHelper.CreateException(ErrorType.ClientDependent, ExceptionTypes.RepersonFile_InvalidParameter, "fieldMapping");
            }

            if (string.IsNullOrEmpty(fileName))
            {
                throw ExceptionHelper.CreateException(ErrorType.ClientDependent, ExceptionTypes.RepersonFile_InvalidParameter, "fileName");
            }

            // Unlike the deperson mapping, these are plain column names with empty entries
            // dropped, so "ip_address,,email," gives two columns; an input of only commas gives an
            // empty array.
            var columnsToReperson = fieldMapping.Split(new []{','}, StringSplitOptions.RemoveEmptyEntries);
            
            // Uses the same streaming and callback pattern as DepersonFile, with the same rule
            // that only ValidCsvFileWithResultRows yields 200.
            _depersonService.RepersonFile(dataSourceCode, Request.Body, columnsToReperson,
                fileName, Response.Body, fr =>
                {
                    Response.Headers.Add("Content-Type", "text/csv");
                    Response.Headers.Add("Content-Disposition", new ContentDispositionHeaderValue("attachment") { FileName = fr.FileName }.ToString());

                    Response.StatusCode = fr.ResultFileType == ResultFileType.ValidCsvFileWithResultRows ? 200 : 400;
                });
        }

        /// <summary>
        /// Export Deperson-Reperson table
        /// </summary>
        /// <param name="dataSourceCode">Data source code.</param>
        /// <param name="fileName">CSV file name, which is added in Content-Disposition response header</param>
        /// <returns>Returns file with CCN values</returns>
        /// <response code="200">OK</response>
        /// <response code="400">Bad Request</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet("export/{dataSourceCode}")]
        [SwaggerProduces("application/csv")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(ErrorDto), 400)]
        [ProducesResponseType(typeof(ErrorDto), 500)]
        [RequiredParameters("*")]
        public void Export(string dataSourceCode, [FromQuery] string fileName)
        {
            // The data source code is checked before the file name, so it is reported first when
            // both are missing.
            if (string.IsNullOrEmpty(dataSourceCode))
            {
                throw ExceptionHelper.CreateException(ErrorType.ClientDependent, ExceptionTypes.Export_InvalidParameter, "dataSourceCode");
            }

            if (string.IsNullOrEmpty(fileName))
            {
                throw ExceptionHelper.CreateException(ErrorType.ClientDependent, ExceptionTypes.Export_InvalidParameter, "fileName");
            }

            // The callback takes no result here, so the attachment name is the caller's fileName;
            // the data source code is passed as the last argument.
            _depersonService.Export(fileName, Response.Body, () =>
            {
                Response.Headers.Add("Content-Type", "application/csv");
                Response.Headers.Add("Content-Disposition", new ContentDispositionHeaderValue("attachment") { FileName = fileName }.ToString());
            }, dataSourceCode);
        }
        /// <summary>
        /// Export Deperson-Reperson table
        /// </summary>
        /// <param name="fileName">CSV file name, which is added in Content-Disposition response header</param>
        /// <returns>Returns file with CCN values</returns>
        /// <response code="200">OK</response>
        /// <response code="400">Bad Request</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet("export")]
        [SwaggerProduces("application/csv")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(ErrorDto), 400)]
        [ProducesResponseType(typeof(ErrorDto), 500)]
        [RequiredParameters("*")]
        public void ExportAll([FromQuery] string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw ExceptionHelper.CreateException(ErrorType.ClientDependent, ExceptionTypes.Export_InvalidParameter, "fileName");
            }

            // Calls the same export as the route with a code, but passes null where that route
            // passes dataSourceCode.
            _depersonService.Export(fileName, Response.Body, () =>
            {
                Response.Headers.Add("Content-Type", "application/csv");
                Response.Headers.Add("Content-Disposition", new ContentDispositionHeaderValue("attachment") { FileName = fileName }.ToString());
            }, null);
        }
        /// <summary>
        /// Import Deperson-Reperson table
        /// </summary>
        /// <returns>Returns import response</returns>
        /// <response code="200">OK</response>
        /// <response code="400">Bad Request</response>
        /// <response code="500">Internal Server Error</response>
        [HttpPost("import")]
        [SwaggerConsumes("text/csv")]
        [SwaggerProduces("application/json")]
        [BinaryPayload]
        [ProducesResponseType(typeof(ImportResponseDto), 200)]
        [ProducesResponseType(typeof(ErrorDto), 400)]
        [ProducesResponseType(typeof(ErrorDto), 500)]
        public ImportResponseDto Import()
        {
            // The whole request body is handed to the service as a CSV stream; its returned
            // message becomes the JSON reply, and this action takes no parameters to check.
            var message = _depersonService.Import(Request.Body);

            var response = new ImportResponseDto
            {
                Message = message
            };

            Response.Headers.Add("Content-Type", "application/json");

            return response;
        }

        /// <summary>
        /// Returns version number
        /// </summary>
        /// <returns>Version response</returns>
        /// <response code="200">OK</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet("version")]
        [SwaggerProduces("application/json")]
        [ProducesResponseType(typeof(VersionDto), 200)]
        [ProducesResponseType(typeof(ErrorDto), 500)]
        public VersionDto GetVersion()
        {
            var response = new VersionDto
            {
                VersionNumber = typeof(Startup).Assembly.GetName().Version.ToString()
            };

            Response.Headers.Add("Content-Type", "application/json");

            return response;
        }
        
        /// <summary>
        /// Enum.TryParse with ignoreCase true accepts names in any letter case and also numeric
        /// strings; DepersonFile's type tokens pass through here too, with the same error type.
        /// </summary>
        private Logic.Types.OriginalValueType ParseOriginalValueType(string originalValueTypeStr)
        {
            if (!Enum.TryParse(originalValueTypeStr, true, out Logic.Types.OriginalValueType originaValueType))
            {
                throw ExceptionHelper.CreateException(ErrorType.ClientDependent, ExceptionTypes.Deperson_InvalidParameter,
                    originalValueTypeStr);
            }
            
            return originaValueType;
        }

        /// <inheritdoc />
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            // Holds the path with its query string, the method and the dumped request headers; the
            // request body is not read here, so uploaded files are never logged.
            var requestDetails =$"Request: Url: {Request.Path}{Request.QueryString}; Method: {Request.Method}; Headers: {HeaderHelper.DumpHeaders(Request.Headers)};";
            
            // The single-value deperson action is the only one whose body is logged, identified by
            // comparing the action route value with its method name.
            if (context.ActionDescriptor.RouteValues["action"] == nameof(Deperson))
            {
                // The as cast yields null if the bound argument is not a DepersonDto, and the
                // null-conditional access then logs a null type instead of throwing.
                var depersonDto = context.ActionArguments["value"] as DepersonDto;

                // The value to deperson is personal data, so only its type is logged.
                TrafficLog.LogTraffic(requestDetails + " Body: " + JsonConvert.SerializeObject(new { depersonDto?.OriginalValueType }, _jsonSerializerSettings));
            }
            else
            {
                // All other actions are logged with request line and headers only.
                TrafficLog.LogTraffic(requestDetails);
            }

            // The base call keeps the Controller's own filter behaviour after logging.
            base.OnActionExecuting(context);
        }

        /// <inheritdoc />
        public override void OnActionExecuted(ActionExecutedContext context)
        {
            // Only actions that finished without an exception are logged here.
            if (context.Exception == null)
            {
                // Casting to HttpStatusCode prints the status name, so 201 is logged as "Created".
                var bodyLogging = $"Response: Status: {(System.Net.HttpStatusCode) Response.StatusCode}; Headers: {HeaderHelper.DumpHeaders(Response.Headers)};";

                // A reperson answer holds the original personal value, so its body is not logged.
                if (context.Result is ObjectResult result && result.Value != null && !(result.Value is RepersonResponseDto))
                {
                    // Other object results are serialized with the camel-case settings; void file
                    // and export actions give no ObjectResult and go to the else branch.
                    TrafficLog.LogTraffic(bodyLogging + " Body: " + JsonConvert.SerializeObject(result.Value, _jsonSerializerSettings));
                }
                else 
                {
                    // Reached for void actions, null values and reperson results, logging only
                    // status and headers.
                    TrafficLog.LogTraffic(bodyLogging);
                }
            }

            // Called whether or not an exception occurred, so base handling always runs.
            base.OnActionExecuted(context);
        }
    }
}
