/*
 * Keeps a list of the file names found in the schedules folder and loads a scheduler from that
 * folder whenever one is asked for by index or name. It also adds, deletes and enables tasks in
 * the scheduler given by the parameterless Load, and syncs all schedulers with the Windows Task
 * Scheduler. The constructor and every rename or removal call Reread, so the list follows the
 * folder. Add, DeleteTask and EnableTask start the "Schedule" service if it is not active, make
 * their edit and save it, then stop the service again only if they started it.
 */
using System;
using System.Collections;
using System.IO;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Management;
using TaskScheduler;
using welratix.common;
using welratix.common.Interop;

namespace welratix.scheduler.device
{
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("44B91B7B-6FC3-4d99-9C46-4071C85062C4")]
	public class WELRATIXSchedulerCollection: IEnumerable
	{
		/// <summary>
		/// Holds bare file names, not scheduler objects, so each indexer access loads a fresh
		/// WELRATIXScheduler.
		/// </summary>
		protected ArrayList m_data = new ArrayList();

		public WELRATIXSchedulerCollection()
		{
			Reread();
		}

		public bool Containts(string id)
		{
			// Names are compared after ToUpper, so "Bob" matches "BOB"; a null id throws
			// NullReferenceException here.
			string _id = id.ToUpper();
			for (int ii = 0; ii < Count; ii++)
				if (((string)m_data[ii]).ToUpper() == _id)
					return true;

			return false;
		}

		public int Count
		{
			get
			{
				return m_data.Count;
			}
		}

		public WELRATIXScheduler this[int index]
		{
			get
			{
				return WELRATIXScheduler.Load((string)m_data[index]);
			}
		}

		public WELRATIXScheduler this[string id]
		{
			get
			{
				string _id = id.ToUpper();
				for (int ii = 0; ii < Count; ii++)
				{
					string _name = (string)m_data[ii];
					if (_name.ToUpper() == _id)
						return WELRATIXScheduler.Load(_name);
				}
				// When no file name matches, a new scheduler is created under the caller's
				// spelling, but m_data and Count are not updated.
				return WELRATIXScheduler.Create(id);
			}
		}

		public void Reread()
		{
			// Clearing first stops repeated calls from adding duplicates; GetFiles lists files
			// only, so subfolders are never entries, and a missing folder throws
			// DirectoryNotFoundException.
			m_data.Clear();

			DirectoryInfo dir_info = new DirectoryInfo(WELRATIXScheduler.SchedulesPath);

			FileInfo[] files = dir_info.GetFiles();

			foreach (FileInfo file in files)
				m_data.Add(file.Name);
		}

		static bool IsActive(ServiceController controller)
		{
			// StartPending and ContinuePending count as active so the callers neither call Start
			// on a service that is already starting nor stop it afterwards.
			switch (controller.Status)
			{
				case ServiceControllerStatus.StartPending:
				case ServiceControllerStatus.Running: 
				case ServiceControllerStatus.ContinuePending:
					return true;

				default:
					return false;
			}
		}

		public void Add(string id, string path, string args, string description, RunUtility where)
		{

			using (ServiceController schedule = new ServiceController ("Schedule"))
			{
				bool _active = IsActive (schedule);

				if (!_active)
					schedule.Start ();

				// There is no timeout, so this blocks until the service reports Running.
				schedule.WaitForStatus (ServiceControllerStatus.Running);

				try
				{
                    // Seeding from a new Guid's hash keeps instances created close together from
                    // sharing a seed; Next's upper bound is exclusive, so minutes are 0 to 59,
                    // hours 0 to 23 and days 0 to 6.
                    Random rnd = new Random(Guid.NewGuid().GetHashCode());
					WELRATIXSchedulerTaskItemTimeStamp stamp = null;

					switch (where)
					{
						case RunUtility.RunHourly:
							stamp = WELRATIXSchedulerTaskItemTimeStamp.Hourly (rnd.Next (0, 60));
							break;
						case RunUtility.RunHourlyNow:
						{
							// Now-based runs are set ten minutes ahead: at 14:55 the hourly minute
							// is 5, and the daily run is 15:05; at 23:55 the daily run is 00:05.
							DateTime now = DateTime.Now;
                            now = now.AddMinutes(10);
							stamp = WELRATIXSchedulerTaskItemTimeStamp.Hourly (now.Minute);
							break;
						}
						case RunUtility.RunDaily:
							stamp = WELRATIXSchedulerTaskItemTimeStamp.Daily (rnd.Next (0, 24), rnd.Next (0, 60));
							break;
						case RunUtility.RunDailyNow:
						{
							DateTime now = DateTime.Now;
							now = now.AddMinutes(10);
							stamp = WELRATIXSchedulerTaskItemTimeStamp.Daily(now.Hour, now.Minute);
							break;
						}
						case RunUtility.RunWeekly:
							stamp = WELRATIXSchedulerTaskItemTimeStamp.Weekly (rnd.Next (0, 7), rnd.Next (0, 24), rnd.Next (0, 60));
							break;
						case RunUtility.RunOnceIn10Min:
							// Six minutes per hour make a run every ten minutes.
							stamp = WELRATIXSchedulerTaskItemTimeStamp.Hourly (new int[]{9, 19, 29, 39, 49, 59});
							break;
						default:
							// An unknown value throws before anything is loaded, and the finally
							// block still stops a service this method started.
							throw new Exception (String.Format ("Unknown enable ({0})", where));
					}

					WELRATIXScheduler scheduler = WELRATIXScheduler.Load();

					WELRATIXSchedulerTaskItem task = new WELRATIXSchedulerTaskItem();
					task.FileName = path;
					task.Arguments = args;
					// An existing task gets its items replaced by the new one, is re-enabled and
					// has its custom flags reset; its description and overtime setting are not
					// touched, so description only applies to new tasks.
					if (scheduler.Containts (id))
					{
						WELRATIXSchedulerTask _task = scheduler [id];

						_task.Clear ();
						_task.Add (task);
						_task.TimeStamps.Add (stamp);
						_task.Enable = EnableState.TaskEnabled;
						_task.Custom = CustomFlags.NoFlags;
					}
					else
					{
						WELRATIXSchedulerTask _task = new WELRATIXSchedulerTask (id);
						_task.TimeStamps.Add (stamp);
						_task.Add (task);
						_task.Overtime = OvertimeFlags.SkipNextRun;
						_task.EMail = "\"\"";
						_task.Description = description;
						scheduler.Add (_task);
					}

					scheduler.Save();
				}
				finally
				{
					if (!_active)
						schedule.Stop ();
				}
			}
		}

		public void DeleteTask(string id)
		{
			// The id is checked before the service is touched, so an unknown id does nothing.
			WELRATIXScheduler sch = WELRATIXScheduler.Load();

			if (sch.Containts (id))
			{
				using (ServiceController schedule = new ServiceController ("Schedule"))
				{
					bool _active = IsActive (schedule);

					if (!_active)
						schedule.Start ();

					schedule.WaitForStatus (ServiceControllerStatus.Running);

					try
					{
						WELRATIXSchedulerTask task = sch [id];

						sch.Remove (task);

						sch.Save();
					}
					finally
					{
						if (!_active)
							schedule.Stop ();
					}
				}
			}
		}

		public void EnableTask(string id, bool enable)
		{
			WELRATIXScheduler sch = WELRATIXScheduler.Load();

			if (sch.Containts (id))
			{
				using (ServiceController schedule = new ServiceController ("Schedule"))
				{
					bool _active = IsActive (schedule);

					if (!_active)
						schedule.Start ();

					schedule.WaitForStatus (ServiceControllerStatus.Running);

					try
					{
						WELRATIXSchedulerTask task = sch [id];

						task.Enable = (enable) ? EnableState.TaskEnabled : EnableState.TaskDisabled;

						sch.Save();
					}
					finally
					{
						if (!_active)
							schedule.Stop ();
					}
				}
			}
		}

		static private string escapeWql(string value)
		{
			if (value == null)
				return null;
			// Backslashes are doubled before quotes are escaped; in the other order the backslash
			// added before a quote would be doubled too. For example O'Neil becomes O\'Neil.
			return value.Replace("\\", "\\\\").Replace("'", "\\'");
		}
		
		static private bool userExists(string name)
		{
			// Ignore current user
			if (String.Compare (WELRATIXScheduler.AdminAliasName, name, true) == 0)
				return true;
			// System user
			if (String.Compare ("SYSTEM", name, true) == 0)
				return true;

			using (ManagementObjectSearcher  ms = new ManagementObjectSearcher("SELECT * FROM Win32_Account WHERE Name = '"+escapeWql(name)+"' AND LocalAccount = 'TRUE'"))
			using (ManagementObjectCollection moc = ms.Get())
			{
				IEnumerator me = moc.GetEnumerator();
				if (me.MoveNext())
				{
					// Only the first match is read; SIDType 1 is a user account, so groups and
					// aliases with that name return false.
					byte sidType = (byte)((ManagementObject)me.Current)["SIDType"];
					return (1 == sidType);
				}
			}
			return false;
		}

		public void SyncWithWindowsScheduler()
		{
			SyncWithWindowsScheduler(false);
		}

		public void SyncWithWindowsScheduler(bool update)
		{
			// First, mark tasks that should be enabled
			using (ZalnotorSchedulesCollection zalnotor_schedule = new ZalnotorSchedulesCollection())
			{
				zalnotor_schedule.PrepareForSync ();

				// Each name here is a schedule file name, treated as a user name; names that are
				// not local users are skipped in both passes.
				foreach (string name in m_data)
				{
					if (userExists(name))
						zalnotor_schedule.MarkUserTasks(name);
				}

				// Remove disabled tasks
				zalnotor_schedule.RemovePrepared ();
			}

			// Second, add or update enabled tasks
			foreach (string name in m_data)
			{
				if (userExists(name))
				{
					WELRATIXScheduler scheduler = WELRATIXScheduler.Load (name);

					scheduler.SyncWithWindowsScheduler ();
					if (update)
					{
						// With update set, every synced scheduler is saved again in the Xml
						// format.
						scheduler.DataFormat = WELRATIXScheduler.DataFileFormat.Xml_Format;
						scheduler.Save ();
					}
				}
			}
		}

		public void EnableScheduler(string name, bool on)
		{
			// Names not in the list are ignored, so no new schedule is created here.
			if (Containts (name))
			{
				WELRATIXScheduler scheduler = WELRATIXScheduler.Load(name);

				scheduler.Enable = on;
				scheduler.Save();
			}
		}

		public void RenameScheduler(string oldName, string newName)
		{
			// An existing schedule under the new name is removed first, so the rename replaces it,
			// but only when the old one is there and is not that same schedule.
			if (Containts (newName) && Containts (oldName) && String.Compare (oldName, newName, true) != 0)
				RemoveScheduler(newName);

			if (Containts (oldName))
			{
				WELRATIXScheduler scheduler = WELRATIXScheduler.Load(oldName);

				scheduler.Rename(newName);
				
				// The rename changes the folder's file names, so the list is rebuilt.
				Reread ();
			}
		}

		public void RemoveScheduler(string name)
		{
			if (Containts (name))
			{
				// Windows tasks for this name are removed before its schedule file is deleted.
				using (ZalnotorSchedulesCollection zalnotor_schedule = new ZalnotorSchedulesCollection (name))
				{
					zalnotor_schedule.PrepareForSync();
					zalnotor_schedule.RemovePrepared();
				}

				File.Delete(WELRATIXScheduler.SchedulePath(name));

				Reread();
			}
		}

		public void RemoveAll()
		{
			// The names are copied because RemoveScheduler calls Reread, which clears m_data, and
			// changing an ArrayList during its foreach throws InvalidOperationException.
			ArrayList _users = new ArrayList();
			foreach (string _name in m_data)                    
				_users.Add (_name);

			foreach (string _name in _users)                    
				RemoveScheduler (_name);
		}

		public void UpdateSchedules()
		{
			SyncWithWindowsScheduler (true);
		}

		///////////////////////////////////////
		// static members

		// Check if schedule task exists
		static public bool ExistsTask(string id)
		{
			using (ZalnotorSchedulesCollection col = new ZalnotorSchedulesCollection())
			{
				return col.Contains (id);
			}
		}

		// Check if the user has any schedule tasks
		static public bool ContainsTasksForUsers(string name)
		{
			using (ZalnotorSchedulesCollection col = new ZalnotorSchedulesCollection(name))
			{
				// True only when at least one Windows task is listed for that name.
				return ( 0 < col.Count );
			}
		}

		static public void RunTask(string id)
		{
			using (ZalnotorSchedulesCollection col = new ZalnotorSchedulesCollection())
			{
				TaskScheduler.Task task = col.OpenTask(id);
                
				try
				{
					// A missing task throws ArgumentException, and the finally block closes the
					// task only when one was opened.
					if (null == task)
						throw new System.ArgumentException(String.Format("Unable to run task {0}: Task is not found", id));
					task.Run ();
				}
				finally
				{
					if (null != task)
						task.Close();
				}
			}
		}

		#region IEnumerable Members
		/// <summary>
		/// Enumerates the file names, not loaded schedulers.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_data.GetEnumerator ();
		}
		#endregion
	}
}
