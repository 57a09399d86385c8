namespace BlazorApp
{
  /// <summary>
  /// The Radzen theme chosen in the layout's drop-down, kept per circuit.
  /// </summary>
  public class ThemeState
  {
    public string CurrentTheme { get; set; } = "default";
  }
}
