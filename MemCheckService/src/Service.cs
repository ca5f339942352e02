/*
 * Hosts a MemCheck instance as a Windows service and exposes it to other processes over .NET
 * Remoting IPC. The constructor creates the object, publishes it under the URI "MemCheck" and
 * builds the channel. OnStart registers that channel and starts the checker. OnStop unregisters
 * the channel and stops the checker. Power events, numeric custom commands and shutdown all act on
 * the same shared memCheck instance, which the constructor creates before any handler can run.
 */
using System.ServiceProcess;
using System.Collections;
using log4net;
using log4net.Config;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Principal;
using ePerformance.Library;
using MemCheck.Interface;
using MemCheck;
using System.IO;
using System.Diagnostics;

namespace MemCheck.Service 
{
   public class Service : System.ServiceProcess.ServiceBase
   {
      /// <summary>
      /// Written to only in OnShutdown, when reporting the stopped state fails.
      /// </summary>
      private static readonly ILog logger = LogManager.GetLogger("ePerformanceServiceLogger");

      /// <summary> 
      /// 设计器程序集需要此变量。
      /// </summary>
      private System.ComponentModel.IContainer components = null;

      /// <summary>
      /// One shared instance used by every handler and by remote clients.
      /// </summary>
      MemCheck memCheck = null;
      private IpcChannel channel;

      /// <summary>
      /// 清理所有正在使用的资源。
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }
		#region 组件设计器生成的代码
      /// <summary> 
      /// 设计器支持所需的方法 - 不要使用代码编辑器 
      /// 修改此方法的内容。
      /// </summary>
      private void InitializeComponent()
      {
         this.CanHandlePowerEvent = true;
         this.ServiceName = "AlririoMemUsageCheckService";
      }
      #endregion
		
      public Service()
      {
         // Loads log4net settings from the application configuration before anything is logged.
         XmlConfigurator.Configure();

         // This call is required by the Windows.Forms Component Designer.
         InitializeComponent();

         // Register MemCheck Remoting
         memCheck = new MemCheck();

         // Publishes this existing object, not a new one per call, as a well-known object typed as
         // IMemCheck. Clients can only reach it after OnStart registers the channel.
         System.Runtime.Remoting.RemotingServices.Marshal(memCheck, "MemCheck", typeof(IMemCheck));

         // Initialize Channel
         IDictionary props = new Hashtable();
         props["name"] = "ipc";
         props["portName"] = "MemCheckv25";
         // Client connection timeout in milliseconds.
         props["connectionTimeout"] = 500;
         // Allows only members of the built-in Users group to connect. The group name is resolved
         // from its well-known SID rather than written as text.
         props["authorizedGroup"] = ImpersonateUser.GetNameByWellKnownSidType(WellKnownSidType.BuiltinUsersSid);

         BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
         // Low filter level deserializes only basic types in incoming calls, so remote method
         // arguments must stay simple.
         serverProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;

         BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();

         channel = new IpcChannel(props, clientProvider, serverProvider);
      }

      protected override void OnStart(string[] args)
      {
         // Remove the channel first (no problem if the channel doesn't exist)
         IChannel chnl = ChannelServices.GetChannel("MemCheck");
         // When no channel named "MemCheck" is registered, GetChannel returns null and this step
         // is skipped.
         if (chnl != null)
         {
            ChannelServices.UnregisterChannel(chnl);
         }

         // Register a channel
         if (channel != null)
         {
            // The second argument turns on channel security when the channel implements
            // ISecurableChannel, which IpcChannel does.
            ChannelServices.RegisterChannel(channel, (object)channel is ISecurableChannel);
         }

         memCheck.OnStart();
      }
 
      protected override void OnStop()
      {
         if (channel != null)
         {
            // Remove the channel
            ChannelServices.UnregisterChannel(channel);
         }

         memCheck.OnStop();
      }

      protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
      {
         switch (powerStatus)
         {
            // Returning true grants the system's suspend request after the checker has been told.
            case PowerBroadcastStatus.QuerySuspend:
               if (memCheck != null)
               {
                  memCheck.QuerySuspend();
               }
               return true;
            case PowerBroadcastStatus.ResumeSuspend:
               if (memCheck != null)
               {
                  memCheck.ResumeSuspend();
               }
               return true;
            default: break;
         }

         // All other power events get the base class default.
         return base.OnPowerEvent(powerStatus);
      }

      protected override void OnCustomCommand(int command)
      {
         // Codes sent through the service control manager trigger checker actions. Any code not
         // listed here is ignored.
         switch (command)
         {
            case 201:
               memCheck.FreeMemory();
               break;
            case 220:
               {
                  // FileMode.Create truncates an existing file, so each 220 command replaces the
                  // previous report.
                  FileStream fs = new FileStream("C:\\MemCheckLog.txt", FileMode.Create, FileAccess.Write);
                  
                  if (fs != null)
                  {
                     StreamWriter sw = new StreamWriter(fs);
                     sw.BaseStream.Seek(0, SeekOrigin.Begin);
                     sw.WriteLine("Total: " + memCheck.TotalDataNumber);
                     // F2 prints two decimals, so a ratio of 12.345 shows as "12.35", followed by
                     // the raw count in parentheses.
                     sw.WriteLine("Above 60%: " + memCheck.Above60Ratio.ToString("F2") + " (" + memCheck.Above60DataNumber + ")");
                     sw.WriteLine("Above 80%: " + memCheck.Above80Ratio.ToString("F2") + " (" + memCheck.Above80DataNumber + ")");
                     sw.Flush();
                     sw.Close();
                     fs.Close();
                  }

                  break;
               }
            case 240:
               memCheck.PopupBalloon();
               break;
            case 230:
               // Codes 230/231 and 235/236 switch two flags on and off in pairs.
               memCheck.AutoMemOptEnabled = true;
               break;
            case 231:
               memCheck.AutoMemOptEnabled = false;
               break;
            case 235:
               memCheck.AutoInformEnabled = true;
               break;
            case 236:
               memCheck.AutoInformEnabled = false;
               break;
            default:
               break;
         }
      }

      /// <summary>
      /// Reports the stopped state to the service control manager itself, using SetServiceStatus on
      /// this service's handle.
      /// </summary>
      protected override void OnShutdown()
      {
         // Notify the service control manager that it is going to shutdown
         NativeAPI.SERVICE_STATUS status;

         // Create the information for service status
         status = new NativeAPI.SERVICE_STATUS();

         // This service runs in its own process (SERVICE_WIN32_OWN_PROCESS)
         // and can interact with the desktop (SERVICE_INTERACTIVE_PROCESS)
         status.ServiceType = NativeAPI.SERVICE_TYPES.SERVICE_WIN32_OWN_PROCESS | NativeAPI.SERVICE_TYPES.SERVICE_INTERACTIVE_PROCESS;

         // The state is stopped.
         status.CurrentState = NativeAPI.SERVICE_STATE.SERVICE_STOPPED;
         status.Win32ExitCode = 0;

         // Send the service status to the service control manager.
         bool ret = NativeAPI.SetServiceStatus(ServiceHandle, ref status);

         // A failed status report is logged with the Win32 error message and is not thrown.
         if (!ret)
         {
            Win32Exception ex = new Win32Exception(Marshal.GetLastWin32Error());
            logger.DebugFormat("{0} {1}", ex.Message, ex.StackTrace);
         }
      }
   } 
}
