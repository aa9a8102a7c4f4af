// Replacement of the MyNX helper library: session helpers, the user folder, and the maker's programs the menu starts.
using System;
using System.Diagnostics;
using System.IO;
using NXOpen.UF;

namespace NXOpen
{
    public static class SessionEx
    {
        public static Session GetSession() => Session.GetSession();

        public static UFSession GetUFSession() => UFSession.GetUFSession();

        /// <summary>Opens the bracket NX keeps round a direct call of the UF function named (JAM.EndUFCall closes it).</summary>
        public static void StartUFCall(string ufFunctionName) => Utilities.JAM.StartUFCall();

        /// <summary>
        /// A path in the user folder: the folder in UGII_USER_DIR when set, else the parent of the
        /// Startup folder that holds GARVIVIO.dll (and this library beside it).
        /// </summary>
        public static string AskUserPath(params string[] paths)
        {
            var root = Environment.GetEnvironmentVariable("UGII_USER_DIR");
            if (string.IsNullOrEmpty(root))
                root = Path.GetDirectoryName(Path.GetDirectoryName(typeof(SessionEx).Assembly.Location));
            return Path.Combine(root, Path.Combine(paths));
        }

        /// <summary>The plug-in's own temporary folder in the user folder, made when missing.</summary>
        public static string TempDirectory => Directory.CreateDirectory(AskUserPath("Temp")).FullName;

        /// <summary>
        /// Loads the translations of the session's UI language for UFTextEx.TranslateString2. The stand-in session runs
        /// in the messages' own language, so there is no file to load.
        /// </summary>
        public static void LoadTranslationFile(Session session) { }

        /// <summary>The name of a button the plug-in handles, or "" for one the library handles itself: it handles none.</summary>
        public static string VerifyButtonName(string buttonName) => buttonName;

        /// <summary>Starts the maker's support chat, a program in Startup.</summary>
        public static void RunClientChat() => Process.Start(AskUserPath("Startup", "OBRELINClientChat.exe"));

        /// <summary>Starts the maker's module updater, a program in Startup.</summary>
        public static void RunModuleUpdate() => Process.Start(AskUserPath("Startup", "OBRELINModuleUpdate.exe"));

        /// <summary>Opens the display part's folder on the desktop (xdg-open here, as Explorer on Windows).</summary>
        public static void OpenFolderInExplorer() =>
            Process.Start("xdg-open", "\"" + Path.GetDirectoryName(GetSession().Parts.Display.FullPath) + "\"");
    }

    public static class UIEx
    {
        /// <summary>The stand-in's dialogs make the blocks an old-style form finds by id with MyNX's blocks.</summary>
        static UIEx() { BlockStyler.BlockDialog.NewBlock = BlockStyler.BlockKinds.New; }

        public static UI GetUI() => UI.GetUI();

        /// <summary>Creates the form through its non-public constructor and shows it; the callers leave the argument null.</summary>
        public static BlockStyler.BlockDialog.DialogResponse ShowForm<T>(object arg = null) where T : BlockStyler.BaseUserBlockForm =>
            ((T)Activator.CreateInstance(typeof(T), true)).Show();
    }
}
