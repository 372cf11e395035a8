namespace Dash.Data
{
    /// <summary>
    /// Where DataLayer takes its data from: its cache while that is fresh, else the server (Default);
    /// only the cache (ForceCache); the server first, the cache when the server gives nothing (ForceServer).
    /// The other names are the ones callers use for these three.
    /// </summary>
    public enum DataSourceOptions
    {
        Default,
        ForceCache,
        ForceServer,

        None = Default,
        Any = Default,
        All = Default,
        AllowCache = Default,
        LocalThenRemote = Default,
        LivePreferLocal = Default,
        LocalAndLiveAsync = Default,
        CacheOnly = Default,
        Cache = Default,
        LocalCachedData = Default,

        Cached = ForceCache,
        ForceCacheOnly = ForceCache,
        LocalOnly = ForceCache,
        DataBase = ForceCache,

        Remote = ForceServer,
        WebService = ForceServer,
        NetworkOnly = ForceServer,
        NetworkFirst = ForceServer,
        NetworkThenCache = ForceServer,
        UpdateFromServer = ForceServer,
        RefreshData = ForceServer,
        RefreshFromDashApi = ForceServer,
        CloudRefreshForced = ForceServer,
        ForceResync = ForceServer,
        ForceInternetConnection = ForceServer,
        LiveAsync = ForceServer
    }
}
