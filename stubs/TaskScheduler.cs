// Stand-in for the TaskScheduler library over the Windows Task Scheduler, which is not on this
// machine. It holds tasks by name (without regard to case) for the life of the process; a task
// keeps its program, its arguments, the account it runs as, a mark of who made it and its
// triggers, and Run starts its program. Triggers are only kept: nothing fires them on time.
using System;
using System.Collections;
using System.Diagnostics;

namespace TaskScheduler
{
	public class ScheduledTasks : IDisposable
	{
		// the tasks of this machine, for the life of the process
		static Hashtable s_tasks = new Hashtable(StringComparer.OrdinalIgnoreCase);

		protected Hashtable m_tasks = s_tasks;

		public string[] GetTaskNames()
		{
			string[] names = new string[m_tasks.Count];
			m_tasks.Keys.CopyTo(names, 0);
			return names;
		}

		// the task of that name, or null
		public Task OpenTask(string name)
		{
			return (Task)m_tasks[name];
		}

		// a new task of that name, in place of any task of that name
		public Task CreateTask(string name)
		{
			Task task = new Task();
			m_tasks[name] = task;
			return task;
		}

		public void DeleteTask(string name)
		{
			m_tasks.Remove(name);
		}

		// the connection is released: the tasks can no longer be reached through it
		public void Dispose()
		{
			m_tasks = null;
		}
	}

	public class Task
	{
		protected string m_application_name;
		protected string m_parameters;
		protected string m_account_name;
		protected string m_creator;
		protected ArrayList m_triggers = new ArrayList();
		protected Process m_process;

		public string ApplicationName { get { return m_application_name; } set { m_application_name = value; } }

		public string Parameters { get { return m_parameters; } set { m_parameters = value; } }

		public string AccountName { get { return m_account_name; } set { m_account_name = value; } }

		public string Creator { get { return m_creator; } set { m_creator = value; } }

		public ArrayList Triggers { get { return m_triggers; } }

		// starts the program now
		public void Run()
		{
			m_process = Process.Start(m_application_name, m_parameters);
		}

		// releases the process that Run started
		public void Close()
		{
			if (null != m_process)
				m_process.Dispose();
			m_process = null;
		}
	}

	public abstract class Trigger
	{
	}

	// every hour at each of the minutes
	public class HourlyTrigger : Trigger
	{
		protected int[] m_minutes;

		public HourlyTrigger(int[] minutes)
		{
			m_minutes = minutes;
		}

		public int[] Minutes { get { return m_minutes; } }
	}

	// every day at hour:minute
	public class DailyTrigger : Trigger
	{
		protected int m_hour;
		protected int m_minute;

		public DailyTrigger(int hour, int minute)
		{
			m_hour = hour;
			m_minute = minute;
		}

		public int Hour { get { return m_hour; } }

		public int Minute { get { return m_minute; } }
	}

	// every week on the day at hour:minute
	public class WeeklyTrigger : DailyTrigger
	{
		protected DayOfWeek m_day;

		public WeeklyTrigger(DayOfWeek day, int hour, int minute) : base(hour, minute)
		{
			m_day = day;
		}

		public DayOfWeek Day { get { return m_day; } }
	}
}
