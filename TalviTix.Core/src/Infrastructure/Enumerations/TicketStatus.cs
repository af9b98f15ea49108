namespace TalviTix.Infrastructure.Enumerations
{
    /// <summary>
    /// A ticket's status, as the tickets table's Status cell names it.
    /// </summary>
    public enum TicketStatus
    {
        Incomplete,
        InProgress,
        Ready,
        Done,
        Closed,
        Resolved
    }
}
