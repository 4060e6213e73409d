namespace Da.Report.Export
{
    /// <summary>A revision event with the properties it is listed with.</summary>
    public sealed record ListedEvent<TEvent, TProps>(TEvent @event, TProps props);
}
