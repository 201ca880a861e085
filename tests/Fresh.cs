using System.IO;
using System.ServiceProcess;
using TaskScheduler;
using welratix.scheduler.device;

namespace tests
{
	static class Fresh
	{
		// an empty schedules folder, no Windows task, a stopped Schedule service, and the
		// collection over them
		public static WELRATIXSchedulerCollection Collection()
		{
			foreach (string file in Directory.GetFiles(WELRATIXScheduler.SchedulesPath))
				File.Delete(file);

			using (ScheduledTasks tasks = new ScheduledTasks())
				foreach (string name in tasks.GetTaskNames())
					tasks.DeleteTask(name);

			new ServiceController("Schedule").Stop();
			return new WELRATIXSchedulerCollection();
		}

		// saves a schedule of name holding one task of id, run at 01:02 each day
		public static WELRATIXScheduler Schedule(string name, string id)
		{
			WELRATIXScheduler scheduler = WELRATIXScheduler.Create(name);
			WELRATIXSchedulerTask task = new WELRATIXSchedulerTask(id);
			WELRATIXSchedulerTaskItem item = new WELRATIXSchedulerTaskItem();
			item.FileName = "/bin/true";
			task.Add(item);
			task.TimeStamps.Add(WELRATIXSchedulerTaskItemTimeStamp.Daily(1, 2));
			scheduler.Add(task);
			scheduler.Save();
			return scheduler;
		}
	}
}
