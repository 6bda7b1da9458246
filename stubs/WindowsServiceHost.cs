// Stand-in for Microsoft.AspNetCore.Hosting.WindowsServices, which is not served for this
// platform: there is no Windows service host here, so RunAsService runs the host like Run().
namespace Microsoft.AspNetCore.Hosting.WindowsServices
{
    /// <summary>
    /// Windows service futtatás helyettesítője
    /// </summary>
    public static class WebHostWindowsServiceExtensions
    {
        /// <summary>
        /// A host futtatása a leállításig.
        /// </summary>
        /// <param name="host">Web host</param>
        public static void RunAsService(this IWebHost host)
        {
            host.Run();
        }
    }
}
