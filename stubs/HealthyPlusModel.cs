// Stand-in for the host application's library HealthyPlusModel (not served by any registry):
// its EF Core context with only the sets and properties that Chronicle reads, plus the keys EF
// Core needs, and the names of the outside services' HTTP clients.
using Microsoft.EntityFrameworkCore;

namespace HealthyPlusModel
{
    public class HealthyPlusContext : DbContext
    {
        public HealthyPlusContext(DbContextOptions<HealthyPlusContext> options) : base(options)
        {
        }

        public DbSet<Manger> Mangers { get; set; }

        public DbSet<ClinicUser> ClinicUsers { get; set; }

        public DbSet<DoctorUser> DoctorUsers { get; set; }

        public DbSet<PatientUser> PatientUsers { get; set; }

        public DbSet<Clinic> Clinics { get; set; }

        public DbSet<UserInterfaceKey> UserInterfaceKeys { get; set; }
    }

    public class Manger
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }

    public class ClinicUser
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }

    public class DoctorUser
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public Doctor Doctor { get; set; }
    }

    public class Doctor
    {
        public int DoctorId { get; set; }
        public string Name { get; set; }
    }

    public class PatientUser
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public Patient Patient { get; set; }
    }

    public class Patient
    {
        public int PatientId { get; set; }
        public string FullName { get; set; }
    }

    public class Clinic
    {
        public int ClinicId { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }

    public class UserInterfaceKey
    {
        public int UserInterfaceKeyId { get; set; }
        public Guid Code { get; set; }
        public Guid Secret { get; set; }
        public bool IsDeleted { get; set; }
        public ICollection<UserInterfaceKeyClinic> UserInterfaceKeyClinic { get; set; } = new List<UserInterfaceKeyClinic>();
    }

    public class UserInterfaceKeyClinic
    {
        public int UserInterfaceKeyClinicId { get; set; }
        public int ClinicId { get; set; }
    }
}

namespace HealthyPlusModel.Model.HttpClient
{
    public static class HttpClientRequestLogTypeEnum
    {
        public const string WhatsApp = "WhatsApp";
        public const string SMSEgypt = "SMSEgypt";
        public const string IPInfo = "IPInfo";
        public const string AllSys = "AllSys";
        public const string DalilalDwaa = "DalilalDwaa";
        public const string SMMControl = "SMMControl";
    }
}
