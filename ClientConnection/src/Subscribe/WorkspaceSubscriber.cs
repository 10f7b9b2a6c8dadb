/*
 * Subscribes a connection to workspace update events, one request per path, and reports whether
 * every reply had an OK status. Resubscribe and Unsubscribe do nothing and return false. Any
 * exception while subscribing is written to the console and makes the result false.
 */
namespace ClientConnection.Subscribe
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;

  using Connection.Workspace.Subscribe;

  using Messaging.Client;
  using Messaging.Response;

  using SoldeLor.Messaging.Messages.Events.Subscribe;

  public class WorkspaceSubscriber : Connection.Workspace.Subscribe.WorkspaceSubscriber
  {
    public override bool Resubscribe(ISyncClient connection)
    {
      return false;
    }

    public override bool Subscribe(ISyncClient connection)
    {
      // Stays true when there are no paths.
      var result = true;

      try
      {
        var tasks = new List<Task<IResponseMessage>>();

        foreach (var path in this.Paths)
        {
          var task = connection.Subscribe(new WorkspaceUpdated(this.WorkspaceName, path));
          tasks.Add(task);

          // The wait sits inside the loop, so each path's request finishes before the next is
          // sent, and earlier replies are checked again on every pass.
          var allReplies = Task.WhenAll(tasks);

          allReplies.Wait();

          if (allReplies.Result.Any(
              (t) =>
                {
                  return (StatusResponse)t.Status != StatusResponse.OK;
                }))
          {
            result = false;
          }
        }
      }
      catch (Exception e)
      {
        Console.WriteLine("Subscribe for vault " + this.WorkspaceName + " failed with exception: " + e.Message);

        return false;
      }

      return result;
    }

    public override bool Unsubscribe(ISyncClient connection)
    {
      return false;
    }
  }
}
