/// <summary>
/// Holds string identifiers for two named visual effects.
/// </summary>
public static class VisualEffect {
    public static string Exclamation = "Exclamation";
    public static string Dying = "Dying";
}
