using System;
using System.IO;
using System.Linq;
using NXOpen;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarviVio.Tests
{
    /// <summary>A temporary copy of the user folder (Config), named by UGII_USER_DIR, with a display part open.</summary>
    internal sealed class UserFolder : IDisposable
    {
        internal readonly string Root = Path.Combine(Path.GetTempPath(), "GarviVio" + Guid.NewGuid().ToString("N"));

        internal UserFolder(string partFile = "")
        {
            Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config"), Path.Combine(Root, "Config"));
            Environment.SetEnvironmentVariable("UGII_USER_DIR", Root);
            var path = Path.Combine(Root, "part.prt");
            File.WriteAllText(path, partFile);
            Session.GetSession().Parts.OpenDisplay(path, out _);
        }

        internal Part Part => Session.GetSession().Parts.Display;

        internal Body Body(string name) => Part.Bodies.Single(b => b.Name == name);

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var dir in Directory.GetDirectories(from)) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
            foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        }

        /// <summary>Runs a dialog with the user's actions as its standard input; returns what it printed.</summary>
        internal static string Answer(string actions, Action show)
        {
            TextReader input = Console.In;
            TextWriter output = Console.Out;
            var printed = new StringWriter();
            Console.SetIn(new StringReader(actions));
            Console.SetOut(printed);
            try { show(); }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(output);
            }
            return printed.ToString();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("UGII_USER_DIR", null);
            Directory.Delete(Root, true);
        }
    }
}
