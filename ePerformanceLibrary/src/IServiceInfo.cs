/*
 * Read-only contract exposing a service's name and two boolean status flags.
 */
using System.ServiceProcess;

namespace ePerformance.Library
{
    public interface IServiceInfo
    {
        string Name { get; }
        bool Present { get; }
        bool Active { get; }
    }
}
