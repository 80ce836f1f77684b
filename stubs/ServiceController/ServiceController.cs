// Stand-in for System.ServiceProcess.ServiceController, the Windows service manager's client,
// which throws NotImplementedException under Mono. Only what PrinterCountersUpdater, PCBL and
// PCCheckNewVersion call. Each service is a file named after the service in one folder that
// every program of the machine shares, /tmp/services/, holding the service's status word
// (Running, Stopped or StopPending). A service is registered by writing its file:
//     mkdir -p /tmp/services && echo Running > "/tmp/services/Printer Counters"
// Stop makes a Running service Stopped, Start makes a service Running. A StopPending service
// hangs while stopping: Stop leaves it so, and a wait for Stopped runs out of time.
using System;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    internal enum ServiceControllerStatus
    {
        Stopped = 1,
        StopPending = 3,
        Running = 4,
    }

    internal class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message) { }
    }

    internal class ServiceController
    {
        public const string Folder = "/tmp/services/";

        private readonly string name;

        public ServiceController(string name)
        {
            this.name = name;
        }

        private string StateFile => Path.Combine(Folder, name);

        /// <summary>The status in the service's file; a service with no file does not exist.</summary>
        public ServiceControllerStatus Status
        {
            get
            {
                if (!File.Exists(StateFile))
                {
                    throw new InvalidOperationException("Service " + name + " was not found on computer '.'.");
                }
                return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(StateFile).Trim(), true);
            }
        }

        public void Start()
        {
            if (Status != ServiceControllerStatus.Running) SetStatus(ServiceControllerStatus.Running);
        }

        public void Stop()
        {
            if (Status == ServiceControllerStatus.Running) SetStatus(ServiceControllerStatus.Stopped);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.Now >= end)
                {
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                }
                Thread.Sleep(250);
            }
        }

        private void SetStatus(ServiceControllerStatus status)
        {
            File.WriteAllText(StateFile, status + "\n");
        }
    }
}
