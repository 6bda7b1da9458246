/*
 * Error code and message that the error middleware serializes as the response body.
 */
namespace ASP.Deperson.App.Dto
{
    public class ErrorDto
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
