/*
 * Declares an async integer getter and a yes-or-no check for one clinic.
 */
namespace Chronicle.Services
{
    public interface IUserInterfaceService
    {
        Task<int> Get();

        Task<bool> Check(int clinicId);
    }
}
