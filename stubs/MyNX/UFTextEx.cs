// Replacement of the MyNX helper library: UI-language translation of the plug-in's messages.
namespace NXOpen.UF
{
    public static class UFTextEx
    {
        /// <summary>The text in the session's UI language; the stand-in session runs in English, the messages' own language.</summary>
        public static string TranslateString2(string text) => text;
    }
}
