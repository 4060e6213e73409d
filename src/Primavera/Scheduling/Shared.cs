using System;
using System.Collections.Generic;

namespace Primavera.Scheduling
{
    /// <summary>
    /// An activity's external early start (P6 "external early start" from an inter-project
    /// relationship), in minutes from the dataset's base date.
    /// </summary>
    public readonly partial struct ExternalEarlyStartDate
    {
        public int Date { get; }

        public ExternalEarlyStartDate(int date)
        {
            Date = date;
        }
    }
}

namespace Primavera.Scheduling.Calendars
{
    /// <summary>
    /// A calendar turned into working-minute arithmetic over minutes from the dataset's base date.
    /// A minute t is working when the real minute [t, t+1) lies inside a shift of its day (the
    /// date's exception, else its weekday pattern). The working count W(t) is the number of
    /// working minutes from a fixed origin to t (only differences matter); all arithmetic goes
    /// through W and its inverse: a start is placed at the beginning of a working minute (Friday 17:00 + 0 is Monday 08:00)
    /// and a finish at the end of one (8 working hours from Monday 08:00 is Monday 16:00 on a
    /// 08:00-16:00 day, and a finish never lands on the next morning).
    /// </summary>
    public sealed partial class ProcessedCalendar
    {
        const int DayMinutes = 1440;

        readonly WorkShift[][] weekShifts;
        readonly int[] weekWork;
        readonly int weekTotal;
        readonly Dictionary<int, WorkShift[]> exceptionShifts = new Dictionary<int, WorkShift[]>();
        readonly DayOfWeek baseDayOfWeek;
        /// <summary>Minutes from the base date's midnight to the base date.</summary>
        readonly int baseOffset;
        /// <summary>Days lo..hi hold every exception; prefix[k] is the work of days [lo, lo+k).</summary>
        readonly int lo, hi;
        readonly long[] prefix;

        public ProcessedCalendar(Calendar calendar, DateTime baseDate)
        {
            baseDayOfWeek = baseDate.Date.DayOfWeek;
            baseOffset = (int)(baseDate - baseDate.Date).TotalMinutes;
            weekShifts = new WorkShift[7][];
            weekWork = new int[7];
            for (var d = 0; d < 7; d++)
            {
                weekShifts[d] = normalise(calendar.WorkWeek != null && d < calendar.WorkWeek.Length ? calendar.WorkWeek[d] : null);
                weekWork[d] = work(weekShifts[d]);
                weekTotal += weekWork[d];
            }
            lo = 0;
            hi = 0;
            if (calendar.Exceptions != null)
            {
                foreach (var exception in calendar.Exceptions)
                {
                    var day = (exception.Key.Date - baseDate.Date).Days;
                    exceptionShifts[day] = normalise(exception.Value);
                    lo = Math.Min(lo, day);
                    hi = Math.Max(hi, day + 1);
                }
            }
            prefix = new long[hi - lo + 1];
            for (var k = 0; k < hi - lo; k++)
                prefix[k + 1] = prefix[k] + work(shiftsOf(lo + k));
        }

        /// <summary>Sorted shifts clipped to the day, overlapping ones merged.</summary>
        static WorkShift[] normalise(WorkShift[] shifts)
        {
            if (shifts == null || shifts.Length == 0)
                return System.Array.Empty<WorkShift>();
            var sorted = (WorkShift[])shifts.Clone();
            System.Array.Sort(sorted, (a, b) => a.StartMinute.CompareTo(b.StartMinute));
            var merged = new List<WorkShift>();
            foreach (var s in sorted)
            {
                var start = Math.Max(0, s.StartMinute);
                var finish = Math.Min(DayMinutes, s.FinishMinute);
                if (finish <= start)
                    continue;
                if (merged.Count > 0 && start <= merged[^1].FinishMinute)
                    merged[^1] = new WorkShift(merged[^1].StartMinute, Math.Max(finish, merged[^1].FinishMinute));
                else
                    merged.Add(new WorkShift(start, finish));
            }
            return merged.ToArray();
        }

        static int work(WorkShift[] shifts)
        {
            var total = 0;
            foreach (var s in shifts)
                total += s.FinishMinute - s.StartMinute;
            return total;
        }

        int dayOfWeek(long day) => (int)((((long)baseDayOfWeek + day) % 7 + 7) % 7);

        WorkShift[] shiftsOf(long day) =>
            exceptionShifts.TryGetValue((int)day, out var shifts) ? shifts : weekShifts[dayOfWeek(day)];

        /// <summary>Work of the days [a, b) from the weekly pattern alone (a &lt;= b).</summary>
        long weekly(long a, long b)
        {
            var n = b - a;
            var total = n / 7 * weekTotal;
            for (var i = 0L; i < n % 7; i++)
                total += weekWork[dayOfWeek(a + i)];
            return total;
        }

        /// <summary>Work of the days [lo, day); negative for days before lo.</summary>
        long workBefore(long day) =>
            day > hi ? prefix[hi - lo] + weekly(hi, day)
            : day < lo ? -weekly(day, lo)
            : prefix[day - lo];

        static long floorDiv(long a, long b) => a >= 0 ? a / b : -((-a + b - 1) / b);

        /// <summary>W(t): working minutes from day lo's midnight to t.</summary>
        long count(long t)
        {
            var abs = t + baseOffset;
            var day = floorDiv(abs, DayMinutes);
            var minute = (int)(abs - day * DayMinutes);
            var total = workBefore(day);
            foreach (var s in shiftsOf(day))
                total += Math.Max(0, Math.Min(minute, s.FinishMinute) - s.StartMinute);
            return total;
        }

        /// <summary>
        /// The earliest time whose working count reaches c: the end of the c-th working minute.
        /// Saturates at int.MaxValue/int.MinValue on a calendar that never works.
        /// </summary>
        long timeAtCount(long c)
        {
            if (weekTotal == 0 && (c > prefix[hi - lo] || c <= 0))
                return c > 0 ? int.MaxValue : int.MinValue;
            // Smallest day d with workBefore(d + 1) >= c, by binary search over a bracket.
            long low, high;
            if (c > prefix[hi - lo])
            {
                low = hi - 1;
                high = hi + 7 * ((c - prefix[hi - lo]) / weekTotal + 2);
            }
            else if (c <= 0)
            {
                low = lo - 7 * (-c / weekTotal + 2);
                high = lo;
            }
            else
            {
                low = lo - 1;
                high = hi;
            }
            while (high - low > 1)
            {
                var mid = low + (high - low) / 2;
                if (workBefore(mid + 1) >= c)
                    high = mid;
                else
                    low = mid;
            }
            var day = high;
            var need = c - workBefore(day);
            foreach (var s in shiftsOf(day))
            {
                var length = s.FinishMinute - s.StartMinute;
                if (need <= length)
                    return day * DayMinutes + s.StartMinute + need - baseOffset;
                need -= length;
            }
            return (day + 1) * DayMinutes - baseOffset;
        }

        static int clamp(long t) => t >= int.MaxValue ? int.MaxValue : t <= int.MinValue ? int.MinValue : (int)t;

        /// <summary>The working count W(t) of a time (see the class comment).</summary>
        public long WorkingCount(int t) => count(t);

        /// <summary>The earliest time with working count c: where a finish at that count lies.</summary>
        public int FinishAtCount(long c) => clamp(timeAtCount(c));

        /// <summary>The latest time with working count c: where a start at that count lies.</summary>
        public int StartAtCount(long c)
        {
            var t = timeAtCount(c + 1);
            return t >= int.MaxValue ? int.MaxValue : clamp(t - 1);
        }

        /// <summary>Working minutes in [from, to); negative when to is before from.</summary>
        public int GetWorkingMinutesBetweenUnsafe(int from, int to) => (int)(count(to) - count(from));

        /// <summary>Working minutes in [from, to); 0 when to is not after from.</summary>
        public int GetWorkingMinutesBetween(int from, int to) => to <= from ? 0 : GetWorkingMinutesBetweenUnsafe(from, to);

        /// <summary>The start of the first working minute at or after t.</summary>
        public int NextWorkingMinute(int t) => StartAtCount(count(t));

        /// <summary>The end of w working minutes counted from t (t itself when w is 0).</summary>
        public int AddWorkingMinutes(int t, int w) => w == 0 ? t : FinishAtCount(count(t) + w);

        /// <summary>
        /// Real minutes from t to the next non-working minute; 0 when the minute [t, t+1) is
        /// non-working. Working stretches that run over midnight are followed for up to a year.
        /// </summary>
        public int GetRealTimeDistanceToNextNonworkingPeriodUnsafe(int t)
        {
            long abs = (long)t + baseOffset;
            var day = floorDiv(abs, DayMinutes);
            var minute = (int)(abs - day * DayMinutes);
            long end = abs;
            for (var i = 0; i < 366; i++)
            {
                var inShift = false;
                foreach (var s in shiftsOf(day))
                {
                    if (s.StartMinute <= minute && minute < s.FinishMinute)
                    {
                        end = day * DayMinutes + s.FinishMinute;
                        inShift = true;
                        break;
                    }
                }
                if (!inShift || end < (day + 1) * DayMinutes)
                    return (int)(end - abs);
                day++;
                minute = 0;
            }
            return int.MaxValue;
        }
    }
}
