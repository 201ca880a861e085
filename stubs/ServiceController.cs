// Stand-in for System.ServiceProcess.ServiceController, the Windows service control manager,
// which is not on this machine. Each service's status is kept for the life of the process:
// it starts as Stopped, Start makes it Running and Stop makes it Stopped again.
using System;
using System.Collections;
using System.Threading;

namespace System.ServiceProcess
{
	public enum ServiceControllerStatus
	{
		Stopped,
		StartPending,
		Running,
		ContinuePending
	}

	public class ServiceController : IDisposable
	{
		// status of each service by name, for the life of the process
		static Hashtable s_status = new Hashtable(StringComparer.OrdinalIgnoreCase);

		protected string m_name;

		public ServiceController(string name)
		{
			m_name = name;
		}

		public ServiceControllerStatus Status
		{
			get
			{
				object status = s_status[m_name];
				return (null == status) ? ServiceControllerStatus.Stopped : (ServiceControllerStatus)status;
			}
		}

		public void Start()
		{
			s_status[m_name] = ServiceControllerStatus.Running;
		}

		public void Stop()
		{
			s_status[m_name] = ServiceControllerStatus.Stopped;
		}

		// returns once the service holds the given status
		public void WaitForStatus(ServiceControllerStatus status)
		{
			while (Status != status)
				Thread.Sleep(250);
		}

		// nothing is held open for a service here
		public void Dispose()
		{
		}
	}
}
