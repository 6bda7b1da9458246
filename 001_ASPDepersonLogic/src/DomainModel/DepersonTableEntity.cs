namespace ASP.Deperson.Logic.DomainModel
{
    using ASP.Deperson.Logic.Helpers;
    using ASP.Deperson.Logic.Types;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// A deperszonalizált entítást tartalmazó tábla entítása.
    /// </summary>
    public class DepersonTableEntity : EntityBase
    {
        /// <summary>
        /// Az adatforrás, ahonnan az eredeti érték származott
        /// </summary>
        [Required]
        public virtual DepersonDataSourceEntity DataSource { get; set; }

        /// <summary>
        /// Az eredeti érték típusa (név, telefonszám, e-mail cím, stb.)
        /// </summary>
        [Required]
        [StringLength(200)]
        public virtual OriginalValueType OriginalValueType { get; set; }

        /// <summary>
        /// Az eredeti érték
        /// </summary>
        [Required]
        [StringLength(2048)]
        public virtual string OriginalValue { get; set; }

        /// <summary>
        /// A deperszonalizált érték
        /// </summary>
        [Required]
        [StringLength(256)]
        public virtual string DepersonValue { get; set; }
    }
}
