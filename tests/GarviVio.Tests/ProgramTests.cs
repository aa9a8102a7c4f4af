using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NXOpen;
using OBRELIN.BOM;
using Xunit;

namespace GarviVio.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void StartUpTurnsPartialLoadingOffRegistersTheMenuActionAndRemovesWhatIsTwoDaysOldFromTheTempFolder()
        {
            using (var folder = new UserFolder())
            {
                var temp = Path.Combine(folder.Root, "Temp");
                Directory.CreateDirectory(Path.Combine(temp, "kept"));
                Directory.CreateDirectory(Path.Combine(temp, "gone"));
                Age(Path.Combine(temp, "49h.txt"), 49);
                Age(Path.Combine(temp, "47h.txt"), 47);
                Age(Path.Combine(temp, "kept", "49h.txt"), 49);
                Age(Path.Combine(temp, "gone", "1h.txt"), 1);
                Directory.SetLastWriteTime(Path.Combine(temp, "gone"), DateTime.Now.AddHours(-49));
                Session.GetSession().Parts.LoadOptions.UsePartialLoading = true;

                Assert.Equal(0, Program.Reg());

                Assert.False(Session.GetSession().Parts.LoadOptions.UsePartialLoading);
                Assert.Equal(new[] { "47h.txt", "kept" }, Directory.GetFileSystemEntries(temp).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(temp, "kept")));
                // A free button runs its tool.
                Assert.Contains("== GarviVioRole ==", UserFolder.Answer("", () => Press("GarviVioRole")));
            }
        }

        [Fact]
        public void StartUpGoesOnWhenTheTempFolderCannotBeHad()
        {
            using (var folder = new UserFolder())
            {
                File.WriteAllText(Path.Combine(folder.Root, "Temp"), "");
                Assert.Equal(0, Program.Reg());
            }
        }

        [Fact]
        public void LicensedAndUnknownButtonsShowTheLicenceMessageAndOpenNoTool()
        {
            using (new UserFolder())
            {
                Program.Reg();
                foreach (var button in new[] { "GarviVioPartAttribute", "NoSuchButton" })
                {
                    string shown = null;
                    Assert.Equal("", UserFolder.Answer("", () => shown = Press(button)));
                    Assert.StartsWith("该功能找不到有效授权！", shown);
                }
            }
        }

        [Fact]
        public void AboutShowsTheFileVersionOfStartupGarvivioDll()
        {
            using (var folder = new UserFolder())
            {
                Directory.CreateDirectory(Path.Combine(folder.Root, "Startup"));
                File.Copy(typeof(Program).Assembly.Location, Path.Combine(folder.Root, "Startup", "GARVIVIO.dll"));
                Program.Reg();
                Assert.Equal("MelroFen Bom v1.0.0.0", Press("BomAbout"));
            }
        }

        [Fact]
        public void ChatAndUpdaterAreStartedFromStartup()
        {
            using (var folder = new UserFolder())
            {
                Directory.CreateDirectory(Path.Combine(folder.Root, "Startup"));
                foreach (var name in new[] { "OBRELINClientChat", "OBRELINModuleUpdate" })
                    Script(Path.Combine(folder.Root, "Startup", name + ".exe"), $"echo {name} > '{folder.Root}/{name}'");
                Program.Reg();
                Press("OBRELINClientChat");
                Press("OBRELINModuleUpdate");
                Assert.Equal("OBRELINClientChat", WaitFor(Path.Combine(folder.Root, "OBRELINClientChat")));
                Assert.Equal("OBRELINModuleUpdate", WaitFor(Path.Combine(folder.Root, "OBRELINModuleUpdate")));
            }
        }

        [Fact]
        public void CurrentFolderOpensTheDisplayPartsFolderOnTheDesktop()
        {
            using (var folder = new UserFolder())
            {
                // xdg-open hands the folder to the program $BROWSER names when no desktop is set.
                var opened = Path.Combine(folder.Root, "opened");
                Environment.SetEnvironmentVariable("BROWSER", Script(Path.Combine(folder.Root, "desktop"), $"echo \"$1\" > '{opened}'"));
                try
                {
                    Program.Reg();
                    Press("OBRELINDfOpenCurrentFolder");
                    Assert.Equal(folder.Root, WaitFor(opened));
                }
                finally { Environment.SetEnvironmentVariable("BROWSER", null); }
            }
        }

        /// <summary>
        /// Presses a menu button as NX does, through the action Reg registered. Returns the text of the window it opened
        /// (null for none), which the user reads and closes with its button.
        /// </summary>
        private static string Press(string button)
        {
            string shown = null;
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                timer.Tick += (sender, e) =>
                {
                    var form = Application.OpenForms.Cast<Form>().FirstOrDefault();
                    if (form == null) return;
                    timer.Stop();
                    // A message box draws its text itself; the About box shows it in a label.
                    shown = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(form) as string
                            ?? string.Concat(form.Controls.OfType<Label>().Select(label => label.Text));
                    ((form.AcceptButton as Button) ?? form.Controls.OfType<Button>().First()).PerformClick();
                };
                timer.Start();
                UI.GetUI().MenuBarManager.PressButton(button, "GarviVio");
            }
            return shown;
        }

        private static void Age(string path, int hours)
        {
            File.WriteAllText(path, "");
            File.SetLastWriteTime(path, DateTime.Now.AddHours(-hours));
        }

        private static string Script(string path, string command)
        {
            File.WriteAllText(path, "#!/bin/sh\n" + command + "\n");
            Process.Start("chmod", $"+x '{path}'").WaitForExit();
            return path;
        }

        /// <summary>What a started program wrote into the file, once it has.</summary>
        private static string WaitFor(string path)
        {
            for (int i = 0; i < 100 && !(File.Exists(path) && new FileInfo(path).Length > 0); i++) Thread.Sleep(100);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }
    }
}
