/*
 * Copies a system event record from the SDK into a project item event, building one DateTime from
 * the record's separate timestamp parts, and looks the repository up by name from the connection
 * on demand.
 */
using System;

namespace MeltaTra.Client
{
  /// <summary>
  /// Raised when a project item changes.
  /// </summary>
  public class ProjectItemEvent
  {
    public Connection Connection;
    internal String RepositoryName;
    public UInt32 ProjectID;
    public UInt32 VersionID;
    public UInt32 ProjectItemID;
    public UInt32 OldID;
    public UInt32 NewID;
    public DateTime DateAndTime;

    internal ProjectItemEvent(Connection oConnection, SDK.TSysEvent tSysEvent)
    {
      this.Connection = oConnection;
      this.RepositoryName = tSysEvent.strRepos;
      this.ProjectID = tSysEvent.nProjectID;
      this.VersionID = tSysEvent.nVersionID;
      this.ProjectItemID = tSysEvent.nProjectItemID;
      this.NewID = tSysEvent.nNewID;
      this.OldID = tSysEvent.nOldID;
      // Only whole seconds are kept, and the DateTime constructor throws if the record's parts do
      // not form a valid date.
      this.DateAndTime = new DateTime(tSysEvent.oTimestamp.nYear, tSysEvent.oTimestamp.nMonth, tSysEvent.oTimestamp.nDay, tSysEvent.oTimestamp.nHour, tSysEvent.oTimestamp.nMinute, tSysEvent.oTimestamp.nSecond);
    }

    public Repository Repository
    {
      get
      {
        return this.Connection.Repositories[RepositoryName];
      }
    }


  }
}
