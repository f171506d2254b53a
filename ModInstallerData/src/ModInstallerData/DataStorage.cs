namespace ModInstallerData
{
    /// <summary>
    /// Shared storage the app imports with "using static"; it names none of its members, so it holds none.
    /// </summary>
    public static class DataStorage
    {
    }
}
