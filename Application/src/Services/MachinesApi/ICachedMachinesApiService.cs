namespace Application.Services.MachinesApi
{
    /// <summary>
    /// Represents a set of API endpoint wrappers allowing to get machines list in a cached style.
    /// </summary>
    public interface ICachedMachinesApiService : IMachinesApiService
    {
        /// <summary>
        /// Clears all cached data which can be stored in the cache.
        /// </summary>
        void ClearCache();
    }
}
