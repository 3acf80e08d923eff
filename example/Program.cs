// The host: the part of the engine that starts the game (filled in by the start issue).
public static class Program
{
    public static void Main(string[] args)
    {
    }
}
