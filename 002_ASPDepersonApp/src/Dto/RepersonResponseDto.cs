/*
 * Plain data carrier with a single string holding a value.
 */
namespace ASP.Deperson.App.Dto
{
    public class RepersonResponseDto
    {
        public string OriginalValue { get; set; }
    }
}
