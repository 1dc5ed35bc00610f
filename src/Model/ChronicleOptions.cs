/*
 * Configuration holding Mongo settings, an endpoint string and an IP info token.
 */
using Chronicle.Model.Mongo;

namespace Chronicle.Model
{
    public class ChronicleOptions
    {
        public MongoOptions Mongo { get; set; }
        public string EndPoint { get; set; }
        public string IPInfoToken { get; set; }
    }
}
