/*
 * Contract for starting a query with arguments, then reading Data once QueryComplete is raised.
 */
using System;

namespace Allabex.DwhCore.MessageBox
{
  public interface IObjAsyncLoader
  {
    void StartQuery(params object[] args);

    object Data { get; }

    event EventHandler QueryComplete;
  }
}
