namespace ASP.Deperson.Logic.DomainModel
{
    /// <summary>
    /// Entitások ősosztálya
    /// </summary>
    public abstract class EntityBase : IEntity
    {
        /// <summary>
        /// Entitás azonosító
        /// </summary>
        public virtual int EntityId { get; set; }
    }
}
