namespace ASP.Deperson.Logic.DomainModel
{
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Adatforrás entitás
    /// </summary>
    public class DepersonDataSourceEntity : EntityBase
    {
        /// <summary>
        /// Adatforrás kód
        /// </summary>
        [Required]
        [StringLength(64)]
        public virtual string Code { get; set; }
    }
}
