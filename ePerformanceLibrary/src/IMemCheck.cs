namespace MemCheck.Interface
{
    /// <summary>
    /// What the models call on the service's remote object.
    /// </summary>
    public interface IMemCheck
    {
        void FreeMemory();
        bool AutoMemOptEnabled { get; set; }
        bool AutoInformEnabled { get; set; }
        float Above60Ratio { get; }
        float Above80Ratio { get; }
        bool IsDriveLocked(string drive);
    }
}
