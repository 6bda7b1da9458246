/*
 * Plain data carrier holding a single version string.
 */
namespace ASP.Deperson.App.Dto
{
    public class VersionDto
    {
        public string VersionNumber { get; set; }
    }
}
