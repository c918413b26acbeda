namespace Zentevik.Platform
{
    /// <summary>
    /// The kernel namespace a named object lives in: Default is the session's own, Global is
    /// shared by all sessions.
    /// </summary>
    public enum SingletonContexts
    {
        Default,
        Global
    }

    /// <summary>
    /// The lock a ReadWriteLock holds; None (the default) means it holds none.
    /// </summary>
    public enum LockTypes
    {
        None,
        Read,
        Write,
        Upgradable
    }

    /// <summary>
    /// Ordered so that the lowest value of a set is the worst: Failure, then Unknown, then Success.
    /// </summary>
    public enum ResultStatus
    {
        Failure,
        Unknown,
        Success
    }

    /// <summary>
    /// Order of the files DirectoryHelper.GetFileDetails returns.
    /// </summary>
    public enum FileSortOptions
    {
        None,
        Name,
        LastWriteTime
    }
}
