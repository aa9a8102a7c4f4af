// Stand-in for the maker's module updater, which is not here: it says what it is and ends.
static class Program
{
    static void Main() => System.Console.WriteLine("OBRELINModuleUpdate: stand-in for the maker's module updater, which is not here.");
}
