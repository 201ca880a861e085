namespace welratix.common
{
	// when a task added by WELRATIXSchedulerCollection.Add runs
	public enum RunUtility
	{
		RunHourly,
		RunHourlyNow,
		RunDaily,
		RunDailyNow,
		RunWeekly,
		RunOnceIn10Min
	}
}
