/*
 * Redirects requests for the site root to the Swagger UI under the configured host URL, and keeps
 * itself out of the API description.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;

namespace ASP.Deperson.App.Controllers
{
    [Route("")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class IndexController: Controller
    {
        private readonly IConfiguration _config;

        public IndexController(IConfiguration configuration)
        {
            _config = configuration;
        }
        
        /// <summary>
        /// Get service home page (redirect to swagger UI).
        /// </summary>
        /// <response code="200">OK</response>
        [HttpGet("")]
        public IActionResult Get()
        {
            // If HostUrl is not configured, the indexer gives null and the target becomes the
            // relative path "/swagger".
            return Redirect(_config["HostUrl"] + "/swagger");
        }
    }
}
