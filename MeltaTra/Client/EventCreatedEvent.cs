namespace MeltaTra.Client
{
  /// <summary>
  /// Raised after an event is created.
  /// </summary>
  public class EventCreatedEvent
  {
    public Connection Connection;
    /// <summary>
    /// Only the event ID is carried; there is no timestamp or repository.
    /// </summary>
    public uint EventID;
  }
}
