using System;
using welratix.scheduler.device;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
	public class MaskTests
	{
		[Fact]
		public void ReadsFieldsFromScheduleSyntax()
		{
			// Parser steps from 0 to 40 by 10 and sets bits 0, 10, 20, 30 and 40. Minute is
			// expected to be the lowest set minute.
			MinutesMask minutes = new MinutesMask("0-40/10");
			Assert.Equal(new int[]{ 0, 10, 20, 30, 40 }, minutes.Indices);
			Assert.Equal(0, minutes.Minute);

			// Day d sets bit d-1, so "15,1" sets bits 14 and 0. Indices come back in ascending
			// order whatever the order of the list.
			DaysOfMonthMask days = new DaysOfMonthMask("15,1");
			Assert.Equal(new int[]{ 1, 15 }, days.Indices);
			Assert.Equal(1, days.DayOfMonth);
			Assert.True(days.BitTest(15));
			Assert.False(days.BitTest(14));
		}

		[Fact]
		public void KeepsTheStoredForm()
		{
			// In the stored form, character i is 1 when minute i is set, and the string ends at
			// the last set minute: {5, 9} gives ten characters.
			Assert.Equal("0000010001", MinutesMask.Convert(new int[]{ 5, 9 }));
			Assert.Equal(new int[]{ 5, 9 }, new MinutesMask("0000010001", true).Indices);
			// Days count from 1, so day 3 is the third character. ConvertMask(3) holds bits 0 and
			// 1, which are days 1 and 2.
			Assert.Equal("001", DaysOfMonthMask.Convert(3));
			Assert.Equal(new int[]{ 3 }, new DaysOfMonthMask("001", true).Indices);
			Assert.Equal(new int[]{ 1, 2 }, DaysOfMonthMask.ConvertMask(3).Indices);
		}

		[Fact]
		public void WritesACronField()
		{
			Assert.Equal("0-20/10", new MinutesMask(new int[]{ 0, 10, 20 }).ToString());
			Assert.Equal("2-31/1", new DaysOfMonthMask("2-31").ToString());
		}

		// Stringer's forms, each read back to the same mask by Parser
		[Theory]
		[InlineData("*")]
		[InlineData("0-4/2")]
		[InlineData("3,4")]
		[InlineData("0,2,5")]
		[InlineData("0,1-5/2")]
		[InlineData("0-4/2,5")]
		[InlineData("7")]
		public void StringerFormsReadBack(string field)
		{
			Assert.Equal(field, new MinutesMask(field).ToString());
		}

		[Fact]
		public void StoredFormIsStarWhenFullAndEndsAtTheLastSetBit()
		{
			Assert.Equal("*", new MinutesMask("*").StringMask);
			Assert.Equal(MinutesMask.All, new MinutesMask("*", true).Indices);
			Assert.Equal("*", new DaysOfMonthMask("1-31").StringMask);
			Assert.Equal("1", new MinutesMask("0").StringMask);
		}

		[Fact]
		public void EmptyMasksAndTooLongStringsThrow()
		{
			// A mask with no bit set has no field, no stored form and no first minute.
			Assert.ThrowsAny<Exception>(() => MinutesMask.ConvertMask(0).ToString());
			Assert.ThrowsAny<Exception>(() => MinutesMask.ConvertMask(0).StringMask);
			Assert.ThrowsAny<Exception>(() => new MinutesMask(new string('1', 61), true));
			Assert.ThrowsAny<Exception>(() => new DaysOfMonthMask(new string('1', 32), true));
			Assert.Throws<ArgumentException>(() => MinutesMask.ConvertMask(0).Minute);
		}

		[Theory]
		[InlineData("60")]
		[InlineData("10-5")]
		[InlineData("0-40/0")]
		[InlineData("5/2")]
		[InlineData("")]
		public void ParserRejectsWhatIsNotAMinuteField(string field)
		{
			// "10-5" fails because Value needs the end to be at least the start, "0-40/0" because
			// the step must be at least 1, and "5/2" because the regex allows a step only after a
			// range. "" splits into one empty part, which the regex rejects.
			Assert.ThrowsAny<Exception>(() => new MinutesMask(field));
		}

		[Fact]
		public void ParserRejectsDaysOutsideTheMonth()
		{
			Assert.ThrowsAny<Exception>(() => new DaysOfMonthMask("0"));
			Assert.ThrowsAny<Exception>(() => new DaysOfMonthMask("32"));
		}
	}
}
