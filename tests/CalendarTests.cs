using System;
using System.Collections.Generic;
using Primavera;
using Primavera.Scheduling.Calendars;
using Xunit;

namespace Da.Tests
{
    public class CalendarTests
    {
        /// <summary>Monday 2026-01-05 00:00; minutes count from here.</summary>
        internal static readonly DateTime BaseDate = new DateTime(2026, 1, 5);

        internal static int M(int day, int hour, int minute = 0) => day * 1440 + hour * 60 + minute;

        /// <summary>Monday to Friday, 08:00-12:00 and 13:00-17:00 (8 working hours).</summary>
        internal static Calendar FiveDay(params DateTime[] holidays)
        {
            var day = new[] { new WorkShift(480, 720), new WorkShift(780, 1020) };
            var week = new WorkShift[7][];
            for (var d = 0; d < 7; d++)
                week[d] = d == 0 || d == 6 ? System.Array.Empty<WorkShift>() : day;
            var exceptions = new Dictionary<DateTime, WorkShift[]>();
            foreach (var h in holidays)
                exceptions[h] = System.Array.Empty<WorkShift>();
            return new Calendar(1, "5d8h", week, exceptions, new TimeConversionFactors(8, 40, 172, 2000));
        }

        [Fact]
        public void WorkingMinutesSkipLunchWeekendsAndHolidays()
        {
            // Wednesday 2026-01-07 is a holiday.
            var cal = new ProcessedCalendar(FiveDay(new DateTime(2026, 1, 7)), BaseDate);
            // Friday 10:00 before the base date to Monday 10:00: 2h + 4h + 2h.
            Assert.Equal(480, cal.GetWorkingMinutesBetween(M(-3, 10), M(0, 10)));
            // Tuesday 11:00 to Thursday 09:00 over the holiday: 1h + 4h + 1h.
            Assert.Equal(360, cal.GetWorkingMinutesBetween(M(1, 11), M(3, 9)));
            Assert.Equal(-360, cal.GetWorkingMinutesBetweenUnsafe(M(3, 9), M(1, 11)));
            Assert.Equal(0, cal.GetWorkingMinutesBetween(M(3, 9), M(1, 11)));
            // A start after Tuesday 17:00 lands on Thursday 08:00; 10 working hours from
            // Tuesday 16:00 end on Friday 09:00.
            Assert.Equal(M(3, 8), cal.NextWorkingMinute(M(1, 17)));
            Assert.Equal(M(4, 9), cal.AddWorkingMinutes(M(1, 16), 600));
            // Four working hours from 08:00 end at 12:00, not at 13:00.
            Assert.Equal(M(0, 12), cal.AddWorkingMinutes(M(0, 8), 240));
            Assert.Equal(60, cal.GetRealTimeDistanceToNextNonworkingPeriodUnsafe(M(0, 11)));
            Assert.Equal(0, cal.GetRealTimeDistanceToNextNonworkingPeriodUnsafe(M(0, 12, 30)));
        }

        [Fact]
        public void ShiftsRunningOverMidnightCountAsOneStretch()
        {
            var week = new WorkShift[7][];
            for (var d = 0; d < 7; d++)
                week[d] = new[] { new WorkShift(0, 120), new WorkShift(1320, 1440) };
            var cal = new ProcessedCalendar(new Calendar(2, "night", week, new Dictionary<DateTime, WorkShift[]>(), new TimeConversionFactors(4, 28, 120, 1460)), BaseDate.AddHours(6));
            // The base date is 06:00, so minute 0 is Monday 06:00 and 23:00 is minute 1020.
            Assert.Equal(180, cal.GetRealTimeDistanceToNextNonworkingPeriodUnsafe(1020));
            Assert.Equal(240, cal.GetWorkingMinutesBetween(0, 1440));
        }
    }
}
