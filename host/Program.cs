// The start: does the engine's part of loading the first scene and running the loop.
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
