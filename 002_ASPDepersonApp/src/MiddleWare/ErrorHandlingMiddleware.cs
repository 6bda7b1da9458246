/*
 * Wraps the rest of the request pipeline and turns any exception it throws into a JSON error
 * response. Invoke awaits the next delegate; on failure HandleExceptionAsync logs the exception,
 * picks a status code and an ErrorDto by exception kind, sets status and content type, and writes
 * the body. LogTraffic records that response in the traffic log. The body sent to the client is
 * serialized with default settings, while the logged copy uses the camel-case settings held in the
 * static field.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using ASP.Deperson.App.Dto;
using ASP.Deperson.App.Helpers;
using ASP.Deperson.Logic.Exceptions;
using ASP.Deperson.Logic.Logging;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NHibernate.Exceptions;
using Serilog;

namespace ASP.Deperson.App.MiddleWare
{
    public class ErrorHandlingMiddleware
    {
        /// <summary>
        /// Camel-case settings, used here only for the logged copy of the error body.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        private readonly RequestDelegate _next;

        public ErrorHandlingMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            try
            {
                await _next(context);
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(context, ex);
            }
        }

        private static Task HandleExceptionAsync(HttpContext context, Exception exception)
        {
            Log.Error(exception, exception.Message);

            // The status starts at 500 and only a DepersonException of type Invalid (400) or
            // NotFound (404) changes it, so database errors, unknown errors and any other
            // ErrorType stay 500.
            var code = HttpStatusCode.InternalServerError;
            ErrorDto error;

            if (exception is DepersonException)
            {
                var depersonException = exception as DepersonException;

                switch (depersonException.ErrorType)
                {
                    case ErrorType.Invalid:
                        code = HttpStatusCode.BadRequest;
                        break;
                    case ErrorType.NotFound:
                        code = HttpStatusCode.NotFound;
                        break;
                    case ErrorType.Unexpected:
                        code = HttpStatusCode.InternalServerError;
                        break;
                }

                // Code and message come from the exception itself, so callers throwing
                // DepersonException control what the client sees.
                error = new ErrorDto
                {
                    ErrorCode = depersonException.ErrorCode,
                    ErrorMessage = depersonException.ErrorMessage
                };
            }
            else if (exception is GenericADOException)
            {
                // NHibernate ADO failures get the fixed code 8001 and a fixed message, so the
                // exception text is only logged and never sent to the client.
                error = new ErrorDto
                {
                    ErrorCode = 8001.ToString(),
                    ErrorMessage = "Hiba az adatbázis elérése közben!"
                };
            }
            else
            {
                // Any other exception gets the catch-all code 9999 with a fixed message.
                error = new ErrorDto
                {
                    ErrorCode = "9999",
                    ErrorMessage = "Ismeretlen eredetű hiba történt!"
                };
            }

            var result = JsonConvert.SerializeObject(error);
            context.Response.ContentType = "application/json";
            context.Response.StatusCode = (int)code;

            // Called after status and content type are set, so the traffic record shows the final
            // status and the JSON content type header.
            LogTraffic(context, error);

            return context.Response.WriteAsync(result);
        }

        private static void LogTraffic(HttpContext context, ErrorDto error)
        {
            var message = $"Response: Status: {(HttpStatusCode)context.Response.StatusCode}; Headers: {HeaderHelper.DumpHeaders(context.Response.Headers)}; Body: {JsonConvert.SerializeObject(error, JsonSerializerSettings)}";
            TrafficLog.LogTraffic(message);
        }
    }
}
