namespace BlazorApp
{
  /// <summary>
  /// Injected by MainLayout, which calls nothing on it; it holds no members.
  /// </summary>
  public class ExampleService
  {
  }
}
