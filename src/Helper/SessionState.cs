/*
 * Holds a single settable string, SessionUser, with no behavior.
 */
namespace BlazorApp.Helper
{
  public class SessionState
  {
    public string SessionUser { get; set; }
  }
}
