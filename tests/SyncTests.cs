/*
 * xUnit tests that drive the scheduler collection and check the Windows task store it writes to.
 * Each test first calls Fresh.Collection(), then adds tasks or writes schedule files, and calls
 * Reread before a sync, update or removal. It then checks results through static queries such as
 * ExistsTask and ContainsTasksForUsers, or by opening tasks through ScheduledTasks.
 */
using System;
using System.IO;
using System.Threading;
using TaskScheduler;
using welratix.common;
using welratix.scheduler.device;
using Xunit;

namespace tests
{
	public class SyncTests
	{
		[Fact]
		public void SyncRemovesTheTasksOfUsersThatAreGoneAndMakesTheOthers()
		{
			WELRATIXSchedulerCollection collection = Fresh.Collection();
			collection.Add("admin-job", "/bin/true", "", "", RunUtility.RunDaily);
			// tasks of users that have no account here (nosuchuser), are only a group (adm), or
			// have no schedule file any more (gone), left by an earlier sync
			foreach (string name in new string[]{ "root", "nosuchuser", "adm", "gone" })
				Fresh.Schedule(name, name + "-job").SyncWithWindowsScheduler();
			// Removing only the file leaves gone-job in the task store with no schedule behind it,
			// and the sync below is expected to delete that task.
			File.Delete(WELRATIXScheduler.SchedulePath("gone"));
			// This task is made directly rather than from a schedule, under a user with no
			// account. The last assertion expects the sync to leave it in place.
			using (ScheduledTasks tasks = new ScheduledTasks())
				tasks.CreateTask("foreign").AccountName = "nosuchuser";

			collection.Reread();
			collection.SyncWithWindowsScheduler();

			Assert.True(WELRATIXSchedulerCollection.ExistsTask("admin-job"));
			Assert.True(WELRATIXSchedulerCollection.ExistsTask("root-job"));
			Assert.False(WELRATIXSchedulerCollection.ExistsTask("nosuchuser-job"));
			Assert.False(WELRATIXSchedulerCollection.ExistsTask("adm-job"));
			Assert.False(WELRATIXSchedulerCollection.ExistsTask("gone-job"));
			Assert.False(WELRATIXSchedulerCollection.ContainsTasksForUsers("adm"));
			// The task was made for "root", so this passing with "ROOT" means the user match is
			// expected to ignore case.
			Assert.True(WELRATIXSchedulerCollection.ContainsTasksForUsers("ROOT"));
			using (ScheduledTasks tasks = new ScheduledTasks())
				Assert.NotNull(tasks.OpenTask("foreign"));
		}

		[Fact]
		public void UpdateSchedulesSyncsAndWritesTheFilesAgain()
		{
			WELRATIXSchedulerCollection collection = Fresh.Collection();
			// The leading XML comment marks the hand-written text. Its absence after
			// UpdateSchedules shows the file was rewritten, while Hour 3 shows the task data
			// survived the round trip.
			File.WriteAllText(WELRATIXScheduler.SchedulePath("root"),
				"<!-- by hand --><Scheduler Enable=\"True\"><Task Id=\"t\" Enable=\"TaskEnabled\" Custom=\"NoFlags\" Overtime=\"NoFlags\">" +
				"<Item FileName=\"/bin/true\" /><TimeStamp Type=\"Daily\" Minutes=\"1\" Hour=\"3\" DayOfWeek=\"Sunday\" /></Task></Scheduler>");
			collection.Reread();

			collection.UpdateSchedules();

			Assert.True(WELRATIXSchedulerCollection.ExistsTask("t"));
			Assert.DoesNotContain("by hand", File.ReadAllText(WELRATIXScheduler.SchedulePath("root")));
			Assert.Equal(3, ((WELRATIXSchedulerTaskItemTimeStamp)WELRATIXScheduler.Load("root")["t"].TimeStamps[0]).Hour);
		}

		[Fact]
		public void RemovesSchedulesWithTheirTasks()
		{
			WELRATIXSchedulerCollection collection = Fresh.Collection();
			foreach (string name in new string[]{ "root", "daemon", "bin" })
				Fresh.Schedule(name, name + "-job").SyncWithWindowsScheduler();
			collection.Reread();

			// Removing one schedule must also remove its task, yet leave the tasks of other users
			// such as bin-job.
			collection.RemoveScheduler("root");
			Assert.False(collection.Containts("root"));
			Assert.False(WELRATIXSchedulerCollection.ExistsTask("root-job"));
			Assert.True(WELRATIXSchedulerCollection.ExistsTask("bin-job"));

			// RemoveAll is expected to empty the collection, delete every schedule file and drop
			// the remaining users' tasks.
			collection.RemoveAll();
			Assert.Equal(0, collection.Count);
			Assert.Empty(Directory.GetFiles(WELRATIXScheduler.SchedulesPath));
			Assert.False(WELRATIXSchedulerCollection.ContainsTasksForUsers("bin"));
			Assert.False(WELRATIXSchedulerCollection.ContainsTasksForUsers("daemon"));
		}

		[Fact]
		public void DisabledTasksAndSchedulesGetNoWindowsTask()
		{
			WELRATIXSchedulerCollection collection = Fresh.Collection();
			collection.Add("on", "/bin/true", "", "", RunUtility.RunDaily);
			collection.Add("off", "/bin/true", "", "", RunUtility.RunDaily);
			// The task and the root schedule are disabled before syncing, so only "on" should
			// reach the task store.
			collection.EnableTask("off", false);
			Fresh.Schedule("root", "root-job");
			collection.Reread();
			collection.EnableScheduler("root", false);

			collection.SyncWithWindowsScheduler();

			Assert.True(WELRATIXSchedulerCollection.ExistsTask("on"));
			Assert.False(WELRATIXSchedulerCollection.ExistsTask("off"));
			Assert.False(WELRATIXSchedulerCollection.ExistsTask("root-job"));
		}

		[Fact]
		public void EachStampBecomesATrigger()
		{
			Fresh.Collection();
			WELRATIXScheduler scheduler = Fresh.Schedule("root", "job");
			WELRATIXSchedulerTask task = scheduler["job"];
			// Clearing first makes the trigger count exactly the three stamps added here, in the
			// same order.
			task.TimeStamps.Clear();
			task.TimeStamps.Add(WELRATIXSchedulerTaskItemTimeStamp.Hourly(new int[]{ 9, 39 }));
			task.TimeStamps.Add(WELRATIXSchedulerTaskItemTimeStamp.Daily(13, 5));
			task.TimeStamps.Add(WELRATIXSchedulerTaskItemTimeStamp.Weekly(0, 22, 30));

			scheduler.SyncWithWindowsScheduler();

			using (ScheduledTasks tasks = new ScheduledTasks())
			{
				TaskScheduler.Task windows_task = tasks.OpenTask("job");
				// The task runs as the schedule's user name and gets one trigger per stamp.
				Assert.Equal(new object[]{ "root", "/bin/true", 3 }, new object[]{ windows_task.AccountName, windows_task.ApplicationName, windows_task.Triggers.Count });
				Assert.Equal(new int[]{ 9, 39 }, Assert.IsType<HourlyTrigger>(windows_task.Triggers[0]).Minutes);
				DailyTrigger daily = Assert.IsType<DailyTrigger>(windows_task.Triggers[1]);
				WeeklyTrigger weekly = Assert.IsType<WeeklyTrigger>(windows_task.Triggers[2]);
				// Weekly(0, 22, 30) is expected to give Sunday at 22:30, so day 0 maps to
				// DayOfWeek.Sunday.
				Assert.Equal(new object[]{ 13, 5, DayOfWeek.Sunday, 22, 30 }, new object[]{ daily.Hour, daily.Minute, weekly.Day, weekly.Hour, weekly.Minute });
			}
		}

		[Fact]
		public void RunTaskStartsTheProgram()
		{
			WELRATIXSchedulerCollection collection = Fresh.Collection();
			// A GUID in the path keeps each run's marker file apart from earlier runs.
			string mark = Path.Combine(Path.GetTempPath(), "welratix-run-" + Guid.NewGuid());
			collection.Add("run", "/bin/sh", "-c \"echo ran > " + mark + "\"", "", RunUtility.RunDaily);
			collection.Reread();
			collection.SyncWithWindowsScheduler();

			WELRATIXSchedulerCollection.RunTask("run");

			// The loop polls up to 100 times, 100 ms apart, for about 10 seconds, so the test does
			// not depend on the program having finished when RunTask returns. It checks the
			// content as well as existence, because the file can exist before the echo has written
			// to it.
			for (int i = 0; i < 100 && !(File.Exists(mark) && File.ReadAllText(mark) == "ran\n"); i++)
				Thread.Sleep(100);
			Assert.Equal("ran\n", File.ReadAllText(mark));
			File.Delete(mark);
			// Running an unknown task name is expected to throw ArgumentException.
			Assert.Throws<ArgumentException>(() => WELRATIXSchedulerCollection.RunTask("nothing"));
		}
	}
}
