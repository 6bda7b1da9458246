/*
 * Plain data carrier with a single string result value.
 */
namespace ASP.Deperson.App.Dto
{
    public class DepersonResponseDto
    {
        public string DepersonValue { get; set; }
    }
}
