namespace ASP.Deperson.Logic.Types
{
    /// <summary>
    /// Eredeti adat típusa
    /// </summary>
    public enum OriginalValueType
    {
        /// <summary>
        /// Név
        /// </summary>
        Name,

        /// <summary>
        /// Telefonszám
        /// </summary>
        PhoneNumber,

        /// <summary>
        /// E-mail cím
        /// </summary>
        Email = 5,

        /// <summary>
        /// IP cím
        /// </summary>
        IpAddress = 100
    }
}
