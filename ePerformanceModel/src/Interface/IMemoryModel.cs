namespace ePerformance.Model.Interface
{
    /// <summary>
    /// What a memory model tells its listeners.
    /// </summary>
    public enum MemoryModelUpdateItem
    {
        OnTimerElapsed,
        AutoMemOptStateChange,
        AutoInformStateChange,
        EndOfFreeMemory,
        ServiceConnected,
        ServiceDisConnected
    }

    public delegate void MemoryModelUpdateEventHandler(object sender, MemoryModelUpdateItem item);

    /// <summary>
    /// The memory figures and the service's memory settings.
    /// </summary>
    public interface IMemoryModel
    {
        long TotalPhysicalMemory { get; }
        long AvailPhysicalMemory { get; }
        bool AutoMemOptEnabled { get; set; }
        bool AutoInformEnabled { get; set; }
        bool IsConnected { get; }
        bool MemoryUpgradeRecommendation { get; }
        void FreePhysicallMemory(bool threaded);
        event MemoryModelUpdateEventHandler MemoryModelUpdateEvent;
    }
}
