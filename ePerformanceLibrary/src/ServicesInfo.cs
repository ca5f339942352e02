/*
 * Answers whether a named Windows service is installed and whether it is running, by asking the
 * service control manager afresh on each property read. Both Present and Active go through one
 * query that opens the manager, opens the service with query rights only, reads its status and
 * closes both handles before returning.
 */
using System;

namespace ePerformance.Library
{
    /// <summary>
    /// The suite's services, as the service control manager knows them.
    /// </summary>
    public class ServicesInfo
    {
        public static readonly IServiceInfo MemCheck = new ServiceInfo("ePerfServ");

        private class ServiceInfo : IServiceInfo
        {
            private readonly string name;

            public ServiceInfo(string name)
            {
                this.name = name;
            }

            public string Name
            {
                get { return name; }
            }

            public bool Present
            {
                get
                {
                    NativeAPI.SERVICE_STATUS status;
                    return query(out status);
                }
            }

            public bool Active
            {
                get
                {
                    NativeAPI.SERVICE_STATUS status;
                    // A stopped, starting or stopping service is present but not active.
                    return query(out status) && status.CurrentState == NativeAPI.SERVICE_STATE.SERVICE_RUNNING;
                }
            }

            /// <summary>
            /// False when the manager or the service cannot be opened.
            /// </summary>
            private bool query(out NativeAPI.SERVICE_STATUS status)
            {
                status = new NativeAPI.SERVICE_STATUS();
                IntPtr manager = NativeAPI.OpenSCManager(null, null, NativeAPI.SC_MANAGER_CONNECT);
                if (manager == IntPtr.Zero)
                    return false;
                IntPtr service = NativeAPI.OpenService(manager, name, NativeAPI.SERVICE_QUERY_STATUS);
                // Short-circuit: QueryServiceStatus runs only on an open handle; a missing service
                // gives found false.
                bool found = service != IntPtr.Zero && NativeAPI.QueryServiceStatus(service, ref status);
                if (service != IntPtr.Zero)
                    NativeAPI.CloseServiceHandle(service);
                // The manager handle is closed on every path past its opening, found or not.
                NativeAPI.CloseServiceHandle(manager);
                return found;
            }
        }
    }
}
