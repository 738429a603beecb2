// The short program that does the game's part for EVREVEL: loads the mod, starts runs and combats, takes typed commands.
namespace Example;

public static class Program
{
    public static int Main()
    {
        try
        {
            Game.LoadMod();
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"error: the mod did not load: {(e.InnerException ?? e).Message}");
            return 1;
        }
        Console.Write(Game.Characters());
        new Game(Console.ReadLine, Console.Write, echo: Console.IsInputRedirected).RunAll();
        return 0;
    }
}
