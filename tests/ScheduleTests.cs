using System;
using System.IO;
using System.ServiceProcess;
using welratix.common;
using welratix.scheduler.device;
using Xunit;

namespace tests
{
	public class ScheduleTests
	{
		/// <summary>
		/// The administrator's schedule is loaded from its file anew on each call. The indexer
		/// returns null for an unknown id, which DeletesAndEnablesTasks relies on.
		/// </summary>
		static WELRATIXSchedulerTask AdminTask(string id)
		{
			return WELRATIXScheduler.Load()[id];
		}

		[Fact]
		public void ListsTheSchedules()
		{
			Fresh.Collection();
			Fresh.Schedule("alice", "a");
			Fresh.Schedule("bob", "b");
			// The collection from Fresh.Collection was made before these two files existed, so a
			// new one is built to list them.
			WELRATIXSchedulerCollection collection = new WELRATIXSchedulerCollection();

			Assert.Equal(2, collection.Count);
			Assert.True(collection.Containts("ALICE"));
			int index = 0;
			// Names are expected in the same order as the integer indexer's schedules. Each
			// fixture task id is the first letter of its user's name, for example "a" for alice.
			foreach (string name in collection)
				Assert.True(collection[index++].Containts(name.Substring(0, 1)));
			Assert.Equal(2, index);
			Assert.True(collection["Bob"].Containts("b"));
			// carol has no file, and the test expects a schedule without task "a" rather than
			// null.
			Assert.False(collection["carol"].Containts("a"));
		}

		[Theory]
		[InlineData(RunUtility.RunHourly, WELRATIXSchedulerTimeStampType.Custom)]
		[InlineData(RunUtility.RunHourlyNow, WELRATIXSchedulerTimeStampType.Custom)]
		[InlineData(RunUtility.RunDaily, WELRATIXSchedulerTimeStampType.Daily)]
		[InlineData(RunUtility.RunDailyNow, WELRATIXSchedulerTimeStampType.Daily)]
		[InlineData(RunUtility.RunWeekly, WELRATIXSchedulerTimeStampType.Weekly)]
		[InlineData(RunUtility.RunOnceIn10Min, WELRATIXSchedulerTimeStampType.Custom)]
		public void AddsATaskToTheAdministratorsSchedule(RunUtility where, WELRATIXSchedulerTimeStampType type)
		{
			Fresh.Collection().Add("job", "/bin/echo", "hi", "says hi", where);

			// "JOB" finds "job" because the scheduler's indexer compares ids without regard to
			// case.
			WELRATIXSchedulerTask task = AdminTask("JOB");
			Assert.Equal("says hi", task.Description);
			Assert.Equal("/bin/echo", ((WELRATIXSchedulerTaskItem)Assert.Single(task.Items)).FileName);
			Assert.Equal(type, ((WELRATIXSchedulerTaskItemTimeStamp)Assert.Single(task.TimeStamps)).Type);
		}

		[Fact]
		public void AddOfAnExistingIdReplacesItsItemAndStamp()
		{
			WELRATIXSchedulerCollection collection = Fresh.Collection();
			collection.Add("job", "/bin/first", "", "", RunUtility.RunHourly);
			// Disabling between the two Adds lets the last assertion show that an Add over an
			// existing id also enables the task again.
			collection.EnableTask("job", false);
			collection.Add("job", "/bin/second", "2", "", RunUtility.RunOnceIn10Min);

			WELRATIXSchedulerTask task = AdminTask("job");
			WELRATIXSchedulerTaskItem item = (WELRATIXSchedulerTaskItem)Assert.Single(task.Items);
			Assert.Equal("/bin/second", item.FileName);
			Assert.Equal("2", item.Arguments);
			WELRATIXSchedulerTaskItemTimeStamp stamp = (WELRATIXSchedulerTaskItemTimeStamp)Assert.Single(task.TimeStamps);
			// RunOnceIn10Min is expected to give six minutes an hour, ten apart, from 9 to 59.
			Assert.Equal(new int[]{ 9, 19, 29, 39, 49, 59 }, stamp.Minutes.Indices);
			Assert.Equal(EnableState.TaskEnabled, task.Enable);
		}

		[Fact]
		public void NowStampsStartTenMinutesOn()
		{
			WELRATIXSchedulerCollection collection = Fresh.Collection();
			DateTime before = DateTime.Now.AddMinutes(10);
			collection.Add("hourly", "/bin/true", "", "", RunUtility.RunHourlyNow);
			collection.Add("daily", "/bin/true", "", "", RunUtility.RunDailyNow);
			// Both times bracket the Adds, so a minute tick in between is allowed. With a start at
			// 12:55:59 and an end at 12:56:00, both 13:05 and 13:06 pass.
			DateTime after = DateTime.Now.AddMinutes(10);

			WELRATIXSchedulerTaskItemTimeStamp hourly = (WELRATIXSchedulerTaskItemTimeStamp)AdminTask("hourly").TimeStamps[0];
			WELRATIXSchedulerTaskItemTimeStamp daily = (WELRATIXSchedulerTaskItemTimeStamp)AdminTask("daily").TimeStamps[0];
			Assert.Contains(hourly.Minutes.Minute, new int[]{ before.Minute, after.Minute });
			// Minutes of the day are compared so that hour and minute are checked together: 13:05
			// gives 785.
			Assert.Contains(daily.Hour * 60 + daily.Minutes.Minute, new int[]{ before.Hour * 60 + before.Minute, after.Hour * 60 + after.Minute });
		}

		[Fact]
		public void AddLeavesTheScheduleServiceAsItWas()
		{
			WELRATIXSchedulerCollection collection = Fresh.Collection();
			ServiceController service = new ServiceController("Schedule");

			collection.Add("job", "/bin/true", "", "", RunUtility.RunDaily);
			Assert.Equal(ServiceControllerStatus.Stopped, service.Status);

			service.Start();
			collection.Add("job", "/bin/true", "", "", RunUtility.RunDaily);
			Assert.Equal(ServiceControllerStatus.Running, service.Status);
		}

		[Fact]
		public void DeletesAndEnablesTasks()
		{
			WELRATIXSchedulerCollection collection = Fresh.Collection();
			collection.Add("keep", "/bin/true", "", "", RunUtility.RunDaily);
			collection.Add("drop", "/bin/true", "", "", RunUtility.RunDaily);

			// Enable and delete find ids without regard to case, and each result is read back from
			// the file.
			collection.EnableTask("KEEP", false);
			Assert.Equal(EnableState.TaskDisabled, AdminTask("keep").Enable);
			collection.EnableTask("keep", true);
			Assert.Equal(EnableState.TaskEnabled, AdminTask("keep").Enable);

			collection.DeleteTask("Drop");
			Assert.Null(AdminTask("drop"));
			Assert.NotNull(AdminTask("keep"));
		}

		[Fact]
		public void EnablesAndRenamesSchedules()
		{
			WELRATIXSchedulerCollection collection = Fresh.Collection();
			Fresh.Schedule("alice", "a");
			Fresh.Schedule("bob", "b");
			// Reread lets the collection, made before the files were saved, list them.
			collection.Reread();

			collection.EnableScheduler("alice", false);
			Assert.False(WELRATIXScheduler.Load("alice").Enable);

			// Renaming onto an existing name is expected to leave one schedule, with alice's task
			// and without bob's.
			collection.RenameScheduler("alice", "bob");
			Assert.Equal(1, collection.Count);
			Assert.False(File.Exists(WELRATIXScheduler.SchedulePath("alice")));
			Assert.True(collection["bob"].Containts("a"));
			Assert.False(collection["bob"].Containts("b"));

			// from a name that is not there, or to its own name in other case, nothing is lost
			collection.RenameScheduler("nobody", "bob");
			// Renaming to the same name in other case keeps the tasks, and the listed name takes
			// the new case.
			collection.RenameScheduler("BOB", "Bob");
			Assert.Equal("Bob", Assert.Single(collection));
			Assert.True(collection["bob"].Containts("a"));
		}

		[Fact]
		public void ASavedScheduleKeepsEveryField()
		{
			// This call only clears the folder, the tasks and the service; its collection goes
			// unused.
			Fresh.Collection();
			WELRATIXScheduler scheduler = Fresh.Schedule("alice", "Job");
			scheduler.Enable = false;
			WELRATIXSchedulerTask task = scheduler["job"];
			task.Enable = EnableState.TaskOff;
			// Combined flags survive the file because Enum.Parse reads back what Convert.ToString
			// wrote, whether that is names joined by commas or a number.
			task.Custom = CustomFlags.SetByAdmin | CustomFlags.HideFromUser;
			task.Overtime = OvertimeFlags.Terminate;
			// Quotes, angle brackets and ampersands check that XmlDocument escapes attribute
			// values and restores them on load.
			task.EMail = "\"\"";
			task.Description = "a <job> & more";
			((WELRATIXSchedulerTaskItem)task.Items[0]).Arguments = "-c 'echo \"x\"'";
			task.TimeStamps.Add(WELRATIXSchedulerTaskItemTimeStamp.Hourly(new int[]{ 5, 59 }));
			task.TimeStamps.Add(WELRATIXSchedulerTaskItemTimeStamp.Weekly(6, 23, 1));
			scheduler.Save();

			WELRATIXScheduler loaded = WELRATIXScheduler.Load("alice");
			WELRATIXSchedulerTask read = loaded["job"];
			WELRATIXSchedulerTaskItem item = (WELRATIXSchedulerTaskItem)read.Items[0];
			// Index 2 is right because the fixture's Daily stamp comes first and the Hourly stamp
			// added here comes second.
			WELRATIXSchedulerTaskItemTimeStamp weekly = (WELRATIXSchedulerTaskItemTimeStamp)read.TimeStamps[2];
			Assert.False(loaded.Enable);
			Assert.Equal(new object[]{ "Job", EnableState.TaskOff, task.Custom, OvertimeFlags.Terminate, task.EMail, task.Description, "/bin/true", "-c 'echo \"x\"'" },
				new object[]{ read.Id, read.Enable, read.Custom, read.Overtime, read.EMail, read.Description, item.FileName, item.Arguments });
			Assert.Equal(new int[]{ 5, 59 }, ((WELRATIXSchedulerTaskItemTimeStamp)read.TimeStamps[1]).Minutes.Indices);
			// Weekly casts 6 to DayOfWeek, and day 0 is Sunday, so the expected day is Saturday.
			Assert.Equal(new object[]{ WELRATIXSchedulerTimeStampType.Weekly, DayOfWeek.Saturday, 23, 1 },
				new object[]{ weekly.Type, weekly.DayOfWeek, weekly.Hour, weekly.Minutes.Minute });
		}
	}
}
