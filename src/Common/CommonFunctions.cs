using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace Chronicle.Common
{
    /// <summary>
    /// Reads the current user's clinic and id from the request's claims (null without a context
    /// or without the claim), and hands out the logs' correlation numbers.
    /// </summary>
    public static class CommonFunctions
    {
        public static int? GetClinicId(HttpContext context)
        {
            return int.TryParse(context?.User.FindFirst("ClinicId")?.Value, out var clinicId) ? clinicId : null;
        }

        public static string GetUserId(HttpContext context)
        {
            return context?.User.FindFirst(ClaimTypes.NameIdentifier)?.Value;
        }

        private static readonly Dictionary<(string, Type), long> LastCorrelationIds = new();

        /// <summary>
        /// One past both the newest number in the log table and the last one this process gave out
        /// for it, so two logs taken before either is saved never share a number.
        /// </summary>
        public static long NextCorrelationId<TLog>(DbContext context, long lastInTable)
        {
            lock (LastCorrelationIds)
            {
                var key = (context.Database.GetConnectionString(), typeof(TLog));
                LastCorrelationIds.TryGetValue(key, out var lastGiven);
                return LastCorrelationIds[key] = Math.Max(lastInTable, lastGiven) + 1;
            }
        }
    }
}
