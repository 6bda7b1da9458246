/*
 * Plain data carrier holding a single message string.
 */
namespace ASP.Deperson.App.Dto
{
    public class ImportResponseDto
    {
        public string Message { get; set; }
    }
}
