/*
 * Reports physical memory figures and forwards memory actions to the MemCheck service over an IPC
 * channel. Total memory is read once at construction; the available amount is re-read on every
 * call. Settings, the upgrade recommendation and service-side freeing are available only while the
 * memCheck proxy is set, and otherwise fall back to false or do nothing. Changes and completed
 * work are announced through MemoryModelUpdateEvent. A read of AutoInformEnabled while
 * disconnected retries Connect.
 */
using System;
using System.Collections;
using System.Threading;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Principal;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization.Formatters;
using ePerformance.Model.Interface;
using ePerformance.Library;
using MemCheck.Interface;

namespace ePerformance.Model
{
    /// <summary>
    /// Provide operations on MemoryModel.
    /// </summary>
    public class MemoryModel : IMemoryModel, IDisposable
    {
        /// <summary>
        /// Status buffer refreshed in place by every AvailPhysicalMemory read.
        /// </summary>
        private MemoryInfo.MEMORYSTATUSEX memInfo = new MemoryInfo.MEMORYSTATUSEX();
        /// <summary>
        /// Filled once in the constructor and never refreshed. Its starting value of -1 is
        /// overwritten straight away.
        /// </summary>
        private long totalPhysicalMemory = -1;
        private IpcChannel m_IpcChan;
        private MemCheck.Interface.IMemCheck memCheck = null;
        private bool serviceready = false;
        /// <summary>
        /// Private delegate behind MemoryModelUpdateEvent, changed only through the synchronized
        /// accessors.
        /// </summary>
        private MemoryModelUpdateEventHandler MemoryModelUpdateEventHandler = null;

        /// <summary>
        /// Constructor for MemoryModel class.
        /// </summary>
        public MemoryModel()
        {
            MemoryInfo.GlobalMemoryStatusEx(ref memInfo);
            totalPhysicalMemory = memInfo.ullTotalPhys;
            Connect();
        }

        /// <summary>
        /// Connect to ipc service MemCheck.
        /// </summary>
        private void Connect()
        {
            if (ServicesInfo.MemCheck.Present && ServicesInfo.MemCheck.Active)
            {
                IDictionary properties = new Hashtable();
                // This name differs from DiskModel's, because a process cannot register two
                // channels with the same name.
                properties["name"] = "ipc ePerformance client 2.5";
                properties["portName"] = Guid.NewGuid().ToString();
                properties["connectionTimeout"] = 500;
                SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                properties["authorizedGroup"] = sid.Translate(typeof(NTAccount)).ToString();
                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                serverProvider.TypeFilterLevel = TypeFilterLevel.Low;
                BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
                m_IpcChan = new IpcChannel(properties, clientProvider, serverProvider);
                try
                {
                    ChannelServices.RegisterChannel(m_IpcChan, (object)m_IpcChan is ISecurableChannel);
                    memCheck = (MemCheck.Interface.IMemCheck)(Activator.GetObject(typeof(MemCheck.Interface.IMemCheck), "ipc://MemCheckv25/MemCheck"));
                }
                catch
                {
                    m_IpcChan = null;
                }
            }
        }

        /// <summary>
        /// Operate the paging memory by using API ClearPageSet in process container dll.
        /// </summary>
        private void memOptProc()
        {
            // Trims working sets locally first, then asks the service to free memory if it is
            // connected. Listeners hear EndOfFreeMemory in both cases.
            WorkingSetControl.MemOptProc(-1);
            if (memCheck != null)
            {
                memCheck.FreeMemory();
            }
            MemoryModelUpdateEventHandler handler = MemoryModelUpdateEventHandler;
            if (handler != null)
            {
                handler(this, MemoryModelUpdateItem.EndOfFreeMemory);
            }
        }

        #region IMemoryModel Members

        public long TotalPhysicalMemory
        {
            get { return totalPhysicalMemory; }
        }

        public long AvailPhysicalMemory
        {
            get
            {
                // Each read makes a fresh system call, so two reads in a row can differ.
                MemoryInfo.GlobalMemoryStatusEx(ref memInfo);
                return memInfo.ullAvailphys;
            }
        }

        public long UsedPhysicalMemory
        {
            // Example: 8 GB total and 3 GB available gives 5 GB used. The total is the figure
            // cached at construction.
            get { return TotalPhysicalMemory - AvailPhysicalMemory; }
        }

        public bool AutoMemOptEnabled
        {
            get
            {
                // Without a proxy the getter reports false and the setter below does nothing,
                // raising no event.
                return memCheck == null ? false : memCheck.AutoMemOptEnabled;
            }
            set
            {
                if (memCheck != null)
                {
                    memCheck.AutoMemOptEnabled = value;
                    if (MemoryModelUpdateEventHandler != null)
                    {
                        MemoryModelUpdateEventHandler(this, MemoryModelUpdateItem.AutoMemOptStateChange);
                    }
                }
            }
        }

        public bool AutoInformEnabled
        {
            get
            {
                if (memCheck != null)
                {
                    // ServiceConnected is raised only on the first successful read after a
                    // (re)connection.
                    if (!serviceready)
                    {
                        if (MemoryModelUpdateEventHandler != null)
                        {
                            MemoryModelUpdateEventHandler(this, MemoryModelUpdateItem.ServiceConnected);
                        }
                        serviceready = true;
                    }
                    return memCheck.AutoInformEnabled;
                }
                else
                {
                    // Each read while disconnected retries the connection. A later read may then
                    // succeed and raise ServiceConnected.
                    Connect();
                    serviceready = false;
                    return false;
                }
            }
            // The change event is raised only when the value could actually be sent to the
            // service.
            set
            {
                if (memCheck != null)
                {
                    memCheck.AutoInformEnabled = value;
                    if (MemoryModelUpdateEventHandler != null)
                    {
                        MemoryModelUpdateEventHandler(this, MemoryModelUpdateItem.AutoInformStateChange);
                    }
                }
            }
        }

        public bool IsConnected
        {
            // Reading AutoInformEnabled first can reconnect and raise ServiceConnected; connected
            // means the service object is held, whatever the setting.
            get { return AutoInformEnabled | memCheck != null; }
        }

        public bool MemoryUpgradeRecommendation
        {
            get
            {
                if (memCheck == null)
                {
                    return false;
                }
                // Both ratios must meet their thresholds. Example: 0.70 and 0.40 gives true; 0.70
                // and 0.20 gives false.
                if (memCheck.Above60Ratio >= 0.66 && memCheck.Above80Ratio >= 0.33)
                {
                    return true;
                }
                return false;
            }
        }

        public void FreePhysicallMemory(bool threaded)
        {
            if (threaded)
            {
                // Threaded mode starts a new dedicated thread rather than using a pool, and
                // returns before the freeing finishes.
                new Thread(new ThreadStart(memOptProc)).Start();
            }
            else
            {
                memOptProc();
            }
        }

        public event MemoryModelUpdateEventHandler MemoryModelUpdateEvent
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                MemoryModelUpdateEventHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                MemoryModelUpdateEventHandler -= value;
            }
        }

        /// <summary>
        /// Unregisters the channel once. Later calls do nothing because the field is cleared.
        /// </summary>
        public void Dispose()
        {
            if (m_IpcChan != null)
            {
                ChannelServices.UnregisterChannel(m_IpcChan);
                m_IpcChan = null;
            }
        }

        #endregion
    }
}
