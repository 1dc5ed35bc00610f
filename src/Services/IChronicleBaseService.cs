namespace Chronicle.Services
{
    /// <summary>
    /// ChronicleBaseService has no public methods: its members are fields and protected lookups.
    /// </summary>
    public interface IChronicleBaseService
    {
    }
}
