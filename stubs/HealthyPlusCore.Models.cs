// Stand-in for the host application's library HealthyPlusCore (not served by any registry):
// the search paging model and the search result that Chronicle uses.
namespace HealthyPlusCore.Models
{
    public class SearchModel
    {
        public int Skip { get; set; }

        public int Take { get; set; }
    }

    public class SearchResponseViewModel
    {
        public int Total { get; set; }

        public object Data { get; set; }
    }
}
