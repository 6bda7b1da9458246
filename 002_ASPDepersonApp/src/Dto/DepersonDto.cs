/*
 * Plain data carrier holding a value string and its type string.
 */
namespace ASP.Deperson.App.Dto
{
    public class DepersonDto
    {
        public string OriginalValue { get; set; }
        public string OriginalValueType { get; set; }
    }
}
