using System;
using System.Collections;
using System.IO;
using System.Xml;
using TaskScheduler;
using welratix.common.Interop;

namespace welratix.scheduler.device
{
	// one user's schedule, kept as one XML file named by the user in the schedules folder
	public class WELRATIXScheduler
	{
		public enum DataFileFormat
		{
			Xml_Format
		}

		// the name under which the administrator's own schedule is kept
		public const string AdminAliasName = "Administrator";

		protected string m_name;
		protected bool m_enable = true;
		protected DataFileFormat m_format = DataFileFormat.Xml_Format;
		protected ArrayList m_tasks = new ArrayList();

		protected WELRATIXScheduler(string name)
		{
			m_name = name;
		}

		// the folder named Schedules beside the library's assembly, created when missing
		static public string SchedulesPath
		{
			get
			{
				string path = Path.Combine(Path.GetDirectoryName(typeof(WELRATIXScheduler).Assembly.Location), "Schedules");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		// the file of that name; names compare without regard to case, as file names on Windows
		static public string SchedulePath(string name)
		{
			foreach (string path in Directory.GetFiles(SchedulesPath))
				if (String.Compare(Path.GetFileName(path), name, true) == 0)
					return path;

			return Path.Combine(SchedulesPath, name);
		}

		// a new, empty, enabled schedule, written only by Save
		static public WELRATIXScheduler Create(string id)
		{
			return new WELRATIXScheduler(id);
		}

		static public WELRATIXScheduler Load()
		{
			return Load(AdminAliasName);
		}

		// the user's schedule read from its file; an empty, enabled one where there is no file
		static public WELRATIXScheduler Load(string name)
		{
			WELRATIXScheduler scheduler = Create(name);
			string path = SchedulePath(name);

			if (!File.Exists(path))
				return scheduler;

			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			scheduler.m_enable = bool.Parse(doc.DocumentElement.GetAttribute("Enable"));

			foreach (XmlElement t in doc.DocumentElement.SelectNodes("Task"))
			{
				WELRATIXSchedulerTask task = new WELRATIXSchedulerTask(t.GetAttribute("Id"));
				task.Enable = Enum.Parse<EnableState>(t.GetAttribute("Enable"));
				task.Custom = Enum.Parse<CustomFlags>(t.GetAttribute("Custom"));
				task.Overtime = Enum.Parse<OvertimeFlags>(t.GetAttribute("Overtime"));
				task.EMail = t.GetAttribute("EMail");
				task.Description = t.GetAttribute("Description");

				foreach (XmlElement i in t.SelectNodes("Item"))
				{
					WELRATIXSchedulerTaskItem item = new WELRATIXSchedulerTaskItem();
					item.FileName = i.GetAttribute("FileName");
					item.Arguments = i.GetAttribute("Arguments");
					task.Add(item);
				}

				foreach (XmlElement s in t.SelectNodes("TimeStamp"))
					task.TimeStamps.Add(new WELRATIXSchedulerTaskItemTimeStamp(
						Enum.Parse<WELRATIXSchedulerTimeStampType>(s.GetAttribute("Type")),
						new MinutesMask(s.GetAttribute("Minutes"), true),
						int.Parse(s.GetAttribute("Hour")),
						Enum.Parse<DayOfWeek>(s.GetAttribute("DayOfWeek"))));

				scheduler.m_tasks.Add(task);
			}

			return scheduler;
		}

		public bool Enable { get { return m_enable; } set { m_enable = value; } }

		public DataFileFormat DataFormat { get { return m_format; } set { m_format = value; } }

		// writes the file, in XML format
		public void Save()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = Append(doc, "Scheduler", "Enable", m_enable);

			foreach (WELRATIXSchedulerTask task in m_tasks)
			{
				XmlElement t = Append(root, "Task", "Id", task.Id, "Enable", task.Enable, "Custom", task.Custom,
					"Overtime", task.Overtime, "EMail", task.EMail, "Description", task.Description);

				foreach (WELRATIXSchedulerTaskItem item in task.Items)
					Append(t, "Item", "FileName", item.FileName, "Arguments", item.Arguments);

				// the minutes are kept in their stored 0/1 form
				foreach (WELRATIXSchedulerTaskItemTimeStamp stamp in task.TimeStamps)
					Append(t, "TimeStamp", "Type", stamp.Type, "Minutes", stamp.Minutes.StringMask,
						"Hour", stamp.Hour, "DayOfWeek", stamp.DayOfWeek);
			}

			doc.Save(SchedulePath(m_name));
		}

		// appends an element with the attributes given as name, value pairs
		static XmlElement Append(XmlNode parent, string name, params object[] attributes)
		{
			XmlElement element = (parent.OwnerDocument ?? (XmlDocument)parent).CreateElement(name);

			for (int i = 0; i < attributes.Length; i += 2)
				element.SetAttribute((string)attributes[i], Convert.ToString(attributes[i + 1]));

			parent.AppendChild(element);
			return element;
		}

		// ids compare without regard to case, as in WELRATIXSchedulerCollection
		public bool Containts(string id)
		{
			return null != this[id];
		}

		// the task of that id, or null
		public WELRATIXSchedulerTask this[string id]
		{
			get
			{
				foreach (WELRATIXSchedulerTask task in m_tasks)
					if (String.Compare(task.Id, id, true) == 0)
						return task;

				return null;
			}
		}

		public void Add(WELRATIXSchedulerTask task)
		{
			m_tasks.Add(task);
		}

		public void Remove(WELRATIXSchedulerTask task)
		{
			m_tasks.Remove(task);
		}

		// the file moves to the new name, which may differ from the old one in case alone
		public void Rename(string newName)
		{
			File.Move(SchedulePath(m_name), Path.Combine(SchedulesPath, newName));
			m_name = newName;
		}

		public void SyncWithWindowsScheduler()
		{
			// This user's Windows tasks are removed first, then made again from the schedule.
			using (ZalnotorSchedulesCollection zalnotor_schedule = new ZalnotorSchedulesCollection(m_name))
			{
				zalnotor_schedule.PrepareForSync();
				zalnotor_schedule.RemovePrepared();
			}

			if (!m_enable)
				return;

			using (ScheduledTasks scheduled = new ScheduledTasks())
			{
				foreach (WELRATIXSchedulerTask task in m_tasks)
				{
					if (EnableState.TaskEnabled != task.Enable)
						continue;

					// Add gives each task one item
					WELRATIXSchedulerTaskItem item = (WELRATIXSchedulerTaskItem)task.Items[0];

					TaskScheduler.Task windows_task = scheduled.CreateTask(task.Id);
					windows_task.ApplicationName = item.FileName;
					windows_task.Parameters = item.Arguments;
					windows_task.AccountName = m_name;
					windows_task.Creator = ZalnotorSchedulesCollection.Creator;

					foreach (WELRATIXSchedulerTaskItemTimeStamp stamp in task.TimeStamps)
						windows_task.Triggers.Add(MakeTrigger(stamp));

					windows_task.Close();
				}
			}
		}

		// the Windows trigger of a time stamp
		static Trigger MakeTrigger(WELRATIXSchedulerTaskItemTimeStamp stamp)
		{
			switch (stamp.Type)
			{
				case WELRATIXSchedulerTimeStampType.Custom:
					return new HourlyTrigger(stamp.Minutes.Indices);
				case WELRATIXSchedulerTimeStampType.Daily:
					return new DailyTrigger(stamp.Hour, stamp.Minutes.Minute);
				case WELRATIXSchedulerTimeStampType.Weekly:
					return new WeeklyTrigger(stamp.DayOfWeek, stamp.Hour, stamp.Minutes.Minute);
				default:
					throw new Exception(String.Format("Unknown time stamp type ({0})", stamp.Type));
			}
		}
	}
}
