using System;
using welratix.common;
using welratix.scheduler.device;

namespace example
{
	// Adds a task for the administrator, syncs the schedules into the Task Scheduler (the
	// stand-in in stubs/ on this machine), checks and runs the task, and reads a minute field.
	class Program
	{
		static void Main()
		{
			WELRATIXSchedulerCollection collection = new WELRATIXSchedulerCollection();
			collection.Add("hello", "/bin/echo", "hello from the task", "says hello", RunUtility.RunDaily);

			// the collection lists the schedule files again, the administrator's among them
			collection.Reread();
			collection.SyncWithWindowsScheduler();
			Console.WriteLine("ExistsTask(hello): {0}", WELRATIXSchedulerCollection.ExistsTask("hello"));

			MinutesMask mask = new MinutesMask("0-40/10,45");
			Console.WriteLine("0-40/10,45 stored as {0}, written as {1}", mask.StringMask, mask);

			WELRATIXSchedulerCollection.RunTask("hello");
		}
	}
}
