namespace ePerformance.Model.Interface
{
    /// <summary>
    /// What a disk model tells its listeners: a kind's current figure, or the end of emptying it.
    /// </summary>
    public enum DiskModelUpdateItem
    {
        None,
        TmpInternetFiles,
        TmpInternetFilesFinish,
        TmpSystemFiles,
        TmpSystemFilesFinish,
        RecycleBin,
        RecycleBinFinish,
        InternetCookies,
        InternetCookiesFinish,
        RecentlyAccessedURLs,
        RecentlyAccessedURLsFinish,
        SavedInternetPWDs,
        SavedInternetPWDsFinish
    }

    public delegate void DiskModelUpdateEventHandler(DiskModelUpdateItem item, long SizeOrNumber);

    /// <summary>
    /// The sizes and counts of the six kinds of clutter, and their emptying.
    /// </summary>
    public interface IDiskModel
    {
        bool Ready { get; }
        long TmpInternetFilesSize { get; }
        long TmpSystemFilesSize { get; }
        long RecycleBinSize { get; }
        long InternetCookiesNumber { get; }
        long RecentlyAccessedURLsNumber { get; }
        long SavedInternetPWDsNumber { get; }
        void EmptyTmpInternetFiles(bool threaded);
        void EmptyTmpSystemFiles(bool threaded);
        void EmptyRecycleBin(bool threaded);
        void EmptyInternetCookies(bool threaded);
        void EmptyRecentlyAccessedURLs(bool threaded);
        void EmptySavedInternetPWDs(bool threaded);
        event DiskModelUpdateEventHandler DiskModelUpdateEvent;
    }
}
