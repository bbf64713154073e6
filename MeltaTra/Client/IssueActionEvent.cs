/*
 * Carries the details of an issue action as stored names and turns them into repository, issue,
 * issue type, action and user objects through the connection's lookups each time one of these
 * properties is read.
 */
using System;
using System.Runtime.Remoting;
using System.Security.Principal;
using System.Security.Permissions;

namespace MeltaTra.Client
{
  /// <summary>
  /// Raised when an action is performed on an issue.
  /// </summary>
  public class IssueActionEvent
  {
    public Connection Connection;
    internal string RepositoryName;
    internal string IssueRef;
    internal string IssueTypeName;
    internal string IssueActionName;
    internal string UserName;
    /// <summary>
    /// The action date and time.
    /// </summary>
    public DateTime DateAndTime;

    public Repository Repository
    {
      get
      {
        return Connection.Repositories[RepositoryName];
      }
    }

    public Issue Issue
    {
      get
      {
        return Repository.Issues[IssueRef];
      }
    }

    public IssueType IssueType
    {
      get
      {
        // Issue types are looked up in the connection-wide collection, reached here through the
        // repository's connection.
        return Repository.Connection.IssueTypes.ByName(IssueTypeName);
      }
    }

    public IssueAction IssueAction
    {
      get
      {
        // Null when the type name does not resolve, so no action lookup is attempted.
        IssueType oIssueType = IssueType;
        if(oIssueType != null)
        {
          return oIssueType.Actions.ByName(IssueActionName);
        }

        return null;
      }
    }

    public UserOrGroup User
    {
      get
      {
        return Connection.Users.ByName(UserName);
      }
    }
  }
}
