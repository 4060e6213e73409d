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
    /// </summary>
    public sealed partial class ProcessedCalendar
    {
    }
}
