/*
 * Resolves and checks clinic access from the UserInterfaceKey request header. The header is Base64
 * UTF-8 text split on colons: the second and third fields are a code Guid and a secret Guid, and
 * for Check the fourth field is a comma-separated list of clinic ids or "null". Both methods match
 * code and secret against non-deleted keys. Get needs exactly one linked clinic; Check tests a
 * clinic id against the stored links and the header list. Failures are thrown, never returned as
 * false.
 */
using HealthyPlusModel;
using Microsoft.EntityFrameworkCore;
using System.Text.RegularExpressions;
using System.Text;
using Microsoft.AspNetCore.Http;

namespace Chronicle.Services
{
    /// <summary>
    /// UserInterfaceService
    /// </summary>

    public class UserInterfaceService : IUserInterfaceService
    {
        /// <summary>
        /// HttpContextAccessor
        /// </summary>
        private IHttpContextAccessor _accessor;

        /// <summary>
        /// HealthyPlusContext
        /// </summary>
        private HealthyPlusContext _db;

        /// <summary>
        /// Constructor
        /// </summary>
        public UserInterfaceService(IHttpContextAccessor accessor,HealthyPlusContext db)
        {
            _accessor = accessor;
            _db = db;
        }

        /// <summary>
        /// Get ClinicId From User Interface Key
        /// </summary>
        /// <exception cref="Exception">Exception</exception>

        public async Task<int> Get()
        {
            // Malformed input fails here or at the parsing below with a format or index exception,
            // not the custom messages.
            byte[] data = Convert.FromBase64String(GetUserInterfaceKey(_accessor.HttpContext));
            string decodedString = Encoding.UTF8.GetString(data);

            // E.g. decoded "x:<code>:<secret>:3,7" gives the Guids at parts[1] and parts[2] and
            // "3,7" at parts[3]; Get needs at least two colons.
            string[] parts = decodedString.Split(':');
            Guid code = Guid.Parse(parts[1]);
            Guid secret = Guid.Parse(parts[2]);

            var userInterfaceKey = await _db.UserInterfaceKeys.Include(s => s.UserInterfaceKeyClinic)
                .FirstOrDefaultAsync(s => s.Code == code && s.Secret == secret && s.IsDeleted == false);

            if (userInterfaceKey == null)
            {
                throw new Exception("User Interface Key is wrong");
            }

            // Zero linked clinics and several linked clinics both fail, so the returned id is
            // unambiguous.
            if (userInterfaceKey.UserInterfaceKeyClinic.Count != 1)
            {
                throw new Exception("User Interface Key Must Contain One Clinic");
            }


            return userInterfaceKey.UserInterfaceKeyClinic.First().ClinicId;

        }

        /// <summary>
        /// Check Clinic From User Interface Key
        /// </summary>
        public async Task<bool> Check(int clinicId)
        {
            string userInterfaceKeyJwt = GetUserInterfaceKey(_accessor.HttpContext);

            // Requests on the patient path pass without any header or database check.
            if (userInterfaceKeyJwt == "skip") return true;

            byte[] data = Convert.FromBase64String(userInterfaceKeyJwt);
            string decodedString = Encoding.UTF8.GetString(data);

            string[] parts = decodedString.Split(':');
            Guid code = Guid.Parse(parts[1]);
            Guid secret = Guid.Parse(parts[2]);
            // Parsed before the database lookup, so a non-integer entry throws ArgumentException
            // even when the key is unknown.
            int[] userInterfaceKeyClinicId = parts[3] == "null" ? Array.Empty<int>() : ConvertStringToArray(parts[3]);

            var userInterfaceKey = await _db.UserInterfaceKeys.Include(s => s.UserInterfaceKeyClinic)
                                       .FirstOrDefaultAsync(s => s.Code == code && s.Secret == secret && s.IsDeleted == false)
                                   ?? throw new Exception("User Interface Key is wrong");

            // A key with no linked clinics accepts any clinicId, and the header list is then
            // ignored.
            if (userInterfaceKey.UserInterfaceKeyClinic.Count == 0)
            {
                return true;
            }

            if (userInterfaceKey.UserInterfaceKeyClinic.FirstOrDefault(s => s.ClinicId == clinicId) == null)
            {
                throw new Exception("ClinicId From Token not Equal ClinicId in User Interface Key");
            }

            // E.g. clinicId 7 with a stored link to 7 passes only if the header list contains 7,
            // as "3,7" does; "null" gives an empty array and always fails.
            if (!userInterfaceKeyClinicId.Any(s => s == clinicId))
            {
                throw new Exception("ClinicId From UserInterfaceKey in Header not Equal ClinicId in Token");
            }

            return true;
        }

        /// <summary>
        /// Get User Interface Key From Header
        /// </summary>
        private string GetUserInterfaceKey(HttpContext context)
        {
            var path = context.Request.Path.Value;

            // Matches paths like /12/patient/34/abc, with numeric segments around "patient" and
            // one final segment with no slash; these return "skip".
            if (!string.IsNullOrEmpty(path) && Regex.IsMatch(path, @"^/\d+/patient/\d+/[^/]+$"))
            {
                return "skip";
            }

            var userInterfaceKey = (string?)context.Request.Headers["UserInterfaceKey"];

            if (!string.IsNullOrEmpty(userInterfaceKey))
            {
                return userInterfaceKey;
            }

            // A missing or empty header throws instead of returning null.
            throw new Exception("Error In Read User Interface Key From Header");
        }

        /// <summary>
        /// Convert List Clinic From UserInterfaceJwt to Array
        /// </summary>
        private static int[] ConvertStringToArray(string input)
        {
            // E.g. "3,7" gives [3, 7]; an empty entry, as in "3,,7", fails TryParse and throws.
            string[] parts = input.Split(',');

            var result = new int[parts.Length];

            for (var i = 0; i < parts.Length; i++)
            {
                if (int.TryParse(parts[i], out int num))
                {
                    result[i] = num;
                }
                else
                {
                    throw new ArgumentException("Input contains non-integer values.");
                }
            }

            return result;
        }
    }
}
