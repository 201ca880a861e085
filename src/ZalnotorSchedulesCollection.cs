using System;
using System.Collections;
using TaskScheduler;

namespace welratix.common.Interop
{
	// the tasks that this library has put into the Windows Task Scheduler: all of them, or those
	// of one user, the account that a task runs as
	public class ZalnotorSchedulesCollection : IDisposable
	{
		// the mark that tells this library's tasks from any others in the scheduler
		internal const string Creator = "Zalnotor";

		protected ScheduledTasks m_scheduler = new ScheduledTasks();
		// task name -> account, names without regard to case as in the scheduler
		protected Hashtable m_tasks = new Hashtable(StringComparer.OrdinalIgnoreCase);
		protected ArrayList m_prepared = new ArrayList();

		public ZalnotorSchedulesCollection() : this(null)
		{
		}

		public ZalnotorSchedulesCollection(string name)
		{
			foreach (string task_name in m_scheduler.GetTaskNames())
			{
				TaskScheduler.Task task = m_scheduler.OpenTask(task_name);

				if (Creator == task.Creator && (null == name || String.Compare(task.AccountName, name, true) == 0))
					m_tasks[task_name] = task.AccountName;

				task.Close();
			}
		}

		public int Count { get { return m_tasks.Count; } }

		public bool Contains(string id)
		{
			return m_tasks.ContainsKey(id);
		}

		// the task, or null; the caller closes it
		public TaskScheduler.Task OpenTask(string id)
		{
			return Contains(id) ? m_scheduler.OpenTask(id) : null;
		}

		// marks every task held for removal
		public void PrepareForSync()
		{
			m_prepared = new ArrayList(m_tasks.Keys);
		}

		// takes the mark off the tasks of that user
		public void MarkUserTasks(string name)
		{
			foreach (DictionaryEntry entry in m_tasks)
				if (String.Compare((string)entry.Value, name, true) == 0)
					m_prepared.Remove(entry.Key);
		}

		// deletes the tasks still marked from the Windows Task Scheduler
		public void RemovePrepared()
		{
			foreach (string task_name in m_prepared)
			{
				m_scheduler.DeleteTask(task_name);
				m_tasks.Remove(task_name);
			}

			m_prepared.Clear();
		}

		public void Dispose()
		{
			m_scheduler.Dispose();
		}
	}
}
