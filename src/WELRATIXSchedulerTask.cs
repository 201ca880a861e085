using System;
using System.Collections;

namespace welratix.scheduler.device
{
	// one task of a user's schedule: what it runs and when
	public class WELRATIXSchedulerTask
	{
		protected string m_id;
		protected ArrayList m_items = new ArrayList();
		protected ArrayList m_time_stamps = new ArrayList();
		protected EnableState m_enable = EnableState.TaskEnabled;
		protected CustomFlags m_custom = CustomFlags.NoFlags;
		protected OvertimeFlags m_overtime = OvertimeFlags.NoFlags;
		protected string m_email = "";
		protected string m_description = "";

		public WELRATIXSchedulerTask(string id)
		{
			m_id = id;
		}

		public string Id { get { return m_id; } }

		public ArrayList Items { get { return m_items; } }

		public ArrayList TimeStamps { get { return m_time_stamps; } }

		public void Add(WELRATIXSchedulerTaskItem item)
		{
			m_items.Add(item);
		}

		// empties both the items and the time stamps
		public void Clear()
		{
			m_items.Clear();
			m_time_stamps.Clear();
		}

		public EnableState Enable { get { return m_enable; } set { m_enable = value; } }

		public CustomFlags Custom { get { return m_custom; } set { m_custom = value; } }

		public OvertimeFlags Overtime { get { return m_overtime; } set { m_overtime = value; } }

		public string EMail { get { return m_email; } set { m_email = value; } }

		public string Description { get { return m_description; } set { m_description = value; } }
	}

	// the program that a task starts
	public class WELRATIXSchedulerTaskItem
	{
		protected string m_file_name = "";
		protected string m_arguments = "";

		public string FileName { get { return m_file_name; } set { m_file_name = value; } }

		public string Arguments { get { return m_arguments; } set { m_arguments = value; } }
	}

	// when a task runs: every hour at each minute of its mask (Custom), every day at its hour
	// and minute (Daily), or every week on its day of the week at its hour and minute (Weekly)
	public class WELRATIXSchedulerTaskItemTimeStamp
	{
		protected WELRATIXSchedulerTimeStampType m_type;
		protected MinutesMask m_minutes;
		protected int m_hour;
		protected DayOfWeek m_day_of_week;

		internal WELRATIXSchedulerTaskItemTimeStamp(WELRATIXSchedulerTimeStampType type, MinutesMask minutes, int hour, DayOfWeek dayOfWeek)
		{
			m_type = type;
			m_minutes = minutes;
			m_hour = hour;
			m_day_of_week = dayOfWeek;
		}

		static public WELRATIXSchedulerTaskItemTimeStamp Hourly(int minute)
		{
			return Hourly(new int[]{ minute });
		}

		static public WELRATIXSchedulerTaskItemTimeStamp Hourly(int[] minutes)
		{
			return new WELRATIXSchedulerTaskItemTimeStamp(WELRATIXSchedulerTimeStampType.Custom, new MinutesMask(minutes), 0, DayOfWeek.Sunday);
		}

		static public WELRATIXSchedulerTaskItemTimeStamp Daily(int hour, int minute)
		{
			return new WELRATIXSchedulerTaskItemTimeStamp(WELRATIXSchedulerTimeStampType.Daily, new MinutesMask(new int[]{ minute }), hour, DayOfWeek.Sunday);
		}

		// day 0 is Sunday, 6 Saturday
		static public WELRATIXSchedulerTaskItemTimeStamp Weekly(int dayOfWeek, int hour, int minute)
		{
			return new WELRATIXSchedulerTaskItemTimeStamp(WELRATIXSchedulerTimeStampType.Weekly, new MinutesMask(new int[]{ minute }), hour, (DayOfWeek)dayOfWeek);
		}

		public WELRATIXSchedulerTimeStampType Type { get { return m_type; } }

		public MinutesMask Minutes { get { return m_minutes; } }

		public int Hour { get { return m_hour; } }

		public DayOfWeek DayOfWeek { get { return m_day_of_week; } }
	}
}
