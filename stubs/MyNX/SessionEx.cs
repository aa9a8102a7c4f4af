// Replacement of the MyNX helper library: session helpers and the user folder.
using System;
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
