namespace ASP.Deperson.Logic.DomainModel
{
    /// <summary>
    /// Azonosítóval rendelkező entitás
    /// </summary>
    public interface IEntity
    {
        /// <summary>
        /// Entitás azonosító
        /// </summary>
        int EntityId { get; set; }
    }
}
