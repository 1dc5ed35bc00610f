using System.Security.Claims;
using Microsoft.AspNetCore.Http;

namespace Chronicle.Common
{
    /// <summary>
    /// Reads the current user's clinic and id from the request's claims; null without a context
    /// or without the claim.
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
    }
}
