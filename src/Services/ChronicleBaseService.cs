/*
 * Provides shared state and lookups for logging services: the constructor reads Mongo settings
 * from options and opens the audit, error and external-API collections, and it stores a SQL
 * logging context and a HealthyPlus domain context. Two protected helpers let subclasses turn
 * lists of user ids or clinic ids into lightweight name and email records read from the domain
 * context. Each instance builds its own MongoClient, so the collections are bound to whatever
 * connection string and database name the options hold when the service is created.
 */
using Chronicle.Model;
using Chronicle.Model.Mongo;
using HealthyPlusModel;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using MongoDB.Driver;

namespace Chronicle.Services
{
    public class ChronicleBaseService : IChronicleBaseService
    {
        public readonly IErrorLoggingService _errorLogger;
        public readonly IHttpContextAccessor _httpContextAccessor;
        public readonly SqlLoggingDbContext _context;
        public readonly HealthyPlusContext _db;

        public readonly IMongoCollection<MongoAuditLog> _auditCollection;
        public readonly IMongoCollection<MongoErrorLog> _errorCollection;
        public readonly IMongoCollection<MongoExternalApiLog> _externalApiCollection;

        public ChronicleBaseService(
            IErrorLoggingService errorLogger,
            IHttpContextAccessor httpContextAccessor,
            IOptions<ChronicleOptions> options,
            SqlLoggingDbContext context,
            HealthyPlusContext db)
        {
            _errorLogger = errorLogger;
            _httpContextAccessor = httpContextAccessor;

            // Mongo settings are checked before anything is connected; without them no collection
            // name or connection string is available, so construction stops here.
            if (options == null || options.Value == null || options.Value.Mongo == null)
                throw new ArgumentNullException(nameof(options), "Mongo configuration is missing");

            if (context == null)
                throw new ArgumentNullException(nameof(context));

            var chronicleOptions = options.Value;
            var mongoOptions = chronicleOptions.Mongo;

            // GetDatabase and GetCollection only return handles, so a wrong name or unreachable
            // server is not detected in the constructor but on the first query.
            var mongoClient = new MongoClient(mongoOptions.ConnectionString);
            var database = mongoClient.GetDatabase(mongoOptions.DatabaseName);

            _auditCollection = database.GetCollection<MongoAuditLog>(mongoOptions.AuditCollectionName);
            _errorCollection = database.GetCollection<MongoErrorLog>(mongoOptions.ErrorCollectionName);
            _externalApiCollection = database.GetCollection<MongoExternalApiLog>(mongoOptions.ExternalApiCollectionName);

            _context = context;
            _db = db;
        }

        /// <summary>
        /// Queries the four user tables in turn and appends their matches in the order Manager,
        /// Clinic, Doctor, Patient, tagging each record with a Type string. An id present in two
        /// tables yields two records, and an id found nowhere is simply absent, so callers cannot
        /// assume one result per requested id. An empty list returns an empty result.
        /// </summary>
        protected async Task<List<object>> LoadUsers(List<string> userList)
        {
            var finalResult = new List<object>();

            // Contains over the in-memory list is translated by EF Core into an IN filter, so each
            // table needs one round trip whatever the list size.
            var managerResult = await _db.Mangers
                                         .Where(s => userList.Contains(s.Id))
                                         .Select(s => new
                                         {
                                             Id = s.Id,
                                             Name = s.Name,
                                             Email = s.Email,
                                             Type = "Manager"
                                         })
                                         .ToListAsync();
            finalResult.AddRange(managerResult);

            var clinicUserResult = await _db.ClinicUsers
                                            .Where(s => userList.Contains(s.Id))
                                            .Select(s => new
                                            {
                                                Id = s.Id,
                                                Name = s.Name,
                                                Email = s.Email,
                                                Type = "Clinic"
                                            })
                                            .ToListAsync();
            finalResult.AddRange(clinicUserResult);

            // Doctor users carry no name of their own; Name comes from the linked Doctor row
            // through the navigation in the projection.
            var doctorUserResult = await _db.DoctorUsers
                                            .Include(s=>s.Doctor)
                                            .Where(s => userList.Contains(s.Id))
                                            .Select(s => new
                                            {
                                                Id = s.Id,
                                                Name = s.Doctor.Name,
                                                Email = s.Email,
                                                Type = "Doctor"
                                            })
                                            .ToListAsync();
            finalResult.AddRange(doctorUserResult);

            // Patient names come from the linked Patient's FullName, e.g. id "p1" gives { Id =
            // "p1", Name = FullName, Type = "Patient" }.
            var patientUserResult = await _db.PatientUsers
                                             .Include(s => s.Patient)
                                            .Where(s => userList.Contains(s.Id))
                                            .Select(s => new
                                            {
                                                Id = s.Id,
                                                Name = s.Patient.FullName,
                                                Email = s.Email,
                                                Type = "Patient"
                                            })
                                            .ToListAsync();
            finalResult.AddRange(patientUserResult);

            return finalResult;
        }

        /// <summary>
        /// Returns a list of anonymous { ClinicId, Name, Email } objects typed as object, so
        /// callers can only serialize it, not read fields directly. The nullable element type lets
        /// ids be passed straight from nullable ClinicId columns.
        /// </summary>
        protected async Task<object> LoadClinics(List<int?> clinicList)
        {
            return await _db.Clinics
            .Where(s => clinicList.Contains(s.ClinicId))
            .Select(s => new
            {
                ClinicId = s.ClinicId,
                Name = s.Name,
                Email = s.Email,
            })
            .ToListAsync();
        }
    }
}
