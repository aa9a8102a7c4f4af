// Stand-in for the maker's support chat, which is not here: it says what it is and ends.
static class Program
{
    static void Main() => System.Console.WriteLine("OBRELINClientChat: stand-in for the maker's support chat, which is not here.");
}
