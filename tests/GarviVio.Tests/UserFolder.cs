using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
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

        /// <summary>
        /// Runs what writes a workbook, answering its save dialog as the user would (typing fileName over the proposed
        /// name when one is given); returns the proposed name. Opening the written workbook last, Mono here hands a
        /// document to no program and throws.
        /// </summary>
        internal static string Save(Action write, string fileName = null)
        {
            string proposed = null;
            Exception opening;
            using (var timer = new Timer { Interval = 200 })
            {
                timer.Tick += (sender, e) =>
                {
                    var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.AcceptButton != null);
                    if (dialog == null) return;
                    timer.Stop();
                    var name = dialog.Controls.OfType<ComboBox>().Single(box => box.TabIndex == 1);
                    proposed = name.Text;
                    if (fileName != null) name.Text = fileName;
                    ((Button)dialog.AcceptButton).PerformClick();
                };
                timer.Start();
                opening = Record.Exception(write);
            }
            Assert.True(opening == null || opening is System.ComponentModel.Win32Exception, $"{opening}");
            return proposed;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("UGII_USER_DIR", null);
            Directory.Delete(Root, true);
        }
    }
}
