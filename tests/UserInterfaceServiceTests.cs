/*
 * Checks IUserInterfaceService with a UserInterfaceKey header made as base64 of the UTF-8 text
 * web:code:secret:clinics, against a seeded key row for clinic 7. The right key yields clinic 7. A
 * wrong secret, or a clinic outside the key or the header, throws. The patient path passes without
 * any key.
 */
using System.Text;
using Chronicle.Services;
using HealthyPlusModel;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Chronicle.Tests;

public class UserInterfaceServiceTests
{
    /// <summary>
    /// Random per run and shared by all tests, since each test seeds the same Code and Secret into
    /// its own fresh database.
    /// </summary>
    private static readonly Guid Code = Guid.NewGuid();
    private static readonly Guid Secret = Guid.NewGuid();

    private static IUserInterfaceService Service(string key, string path = "/api/visits")
    {
        var provider = TestHost.Build(path, r => r.Headers["UserInterfaceKey"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(key)));
        var db = provider.Get<HealthyPlusContext>();
        db.UserInterfaceKeys.Add(new UserInterfaceKey { Code = Code, Secret = Secret, UserInterfaceKeyClinic = { new UserInterfaceKeyClinic { ClinicId = 7 } } });
        db.SaveChanges();
        return provider.Get<IUserInterfaceService>();
    }

    [Fact]
    public async Task RightKeyGivesItsClinicAndPassesTheCheck()
    {
        var service = Service($"web:{Code}:{Secret}:7");

        Assert.Equal(7, await service.Get());
        Assert.True(await service.Check(7));
    }

    [Fact]
    public async Task WrongKeyIsRefused()
    {
        var service = Service($"web:{Code}:{Guid.NewGuid()}:7");

        Assert.Equal("User Interface Key is wrong", (await Assert.ThrowsAsync<Exception>(service.Get)).Message);
        Assert.Equal("User Interface Key is wrong", (await Assert.ThrowsAsync<Exception>(() => service.Check(7))).Message);
    }

    [Fact]
    public async Task ClinicOutsideTheKeyOrTheHeaderIsRefused()
    {
        // The header lists clinics 7 and 8 but the key row holds only 7, so checking 8 is refused.
        var ex = await Assert.ThrowsAsync<Exception>(() => Service($"web:{Code}:{Secret}:7,8").Check(8));
        Assert.Equal("ClinicId From Token not Equal ClinicId in User Interface Key", ex.Message);

        // The header's clinic part is null while the token claims clinic 7.
        ex = await Assert.ThrowsAsync<Exception>(() => Service($"web:{Code}:{Secret}:null").Check(7));
        Assert.Equal("ClinicId From UserInterfaceKey in Header not Equal ClinicId in Token", ex.Message);
    }

    [Fact]
    public async Task PatientPathSkipsTheCheckWithoutAKey()
    {
        var service = TestHost.Build("/3/patient/12/profile").Get<IUserInterfaceService>();

        // No header is set, and 99 differs from the token's clinic 7, yet Check passes on this
        // path.
        Assert.True(await service.Check(99));
    }
}
