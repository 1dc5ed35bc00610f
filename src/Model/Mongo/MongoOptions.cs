namespace Chronicle.Model.Mongo
{
    /// <summary>
    /// Mongo settings, bound from the Chronicle:Mongo configuration section.
    /// </summary>
    public class MongoOptions
    {
        public string ConnectionString { get; set; }
        public string DatabaseName { get; set; }
        public string AuditCollectionName { get; set; }
        public string ErrorCollectionName { get; set; }
        public string ExternalApiCollectionName { get; set; }
    }
}
