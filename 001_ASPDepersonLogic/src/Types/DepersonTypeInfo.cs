using ASP.Deperson.Logic.Exceptions;
using ASP.Deperson.Logic.Helpers;
using ASP.Deperson.Logic.Types;

namespace ASP.Deperson.Logic.Types
{
    /// <summary>
    /// Deperszonalizációs típushoz kapcsolódó adatok
    /// </summary>
    public class DepersonTypeInfo
    {
        /// <summary>
        /// Eredeti adat típusa
        /// </summary>
        public OriginalValueType OriginalType { get; set; }

        /// <summary>
        /// Eredeti adat elfedéséhez használt szabályleíró karakterlánc
        /// </summary>
        public string RegexString { get; set; }

        /// <summary>
        /// Eredeti adat elfedéséhez használt egyedi Salt érték
        /// </summary>
        public string Salt { get; set; }
    }
}
