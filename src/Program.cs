/*
 * Registers a menu callback at NX start-up, clears old entries from the session temp folder, and
 * routes menu presses to dialogs and tools. ActionCallback first offers a button to FreeFunction,
 * which handles unlicensed entries such as the about box and the template dialog. Names it does
 * not know go to AdvancedFeatures, which needs either of two licence features. GetUnloadOption
 * keeps the library loaded until the session ends.
 */
using MyNX;
using MyNX.Help;
using NXOpen;
using NXOpen.UF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using EvbeNex.InfManagement;
using OBRELIN.BOM.BOM;
using OBRELIN.BOM.ProjectManagement;
using OBRELIN.BOM.ScrewEjectorPin;
using System.Diagnostics;

namespace OBRELIN.BOM
{
    public static class Program
    {
        internal static string data = "";
        /// <summary>
        /// Product name shown with the DLL file version in the about box.
        /// </summary>
        internal static string projectName = "MelroFen Bom";

        /// <summary>
        /// Appends the full path of each file directly inside path to filePart, without entering
        /// subfolders; throws if path is missing or unreadable.
        /// </summary>
        internal static void GetFileName(string path, ref List<string> dirPart, ref List<string> filePart)
        {
            DirectoryInfo theFolder = new DirectoryInfo(path);
            foreach (FileInfo NextFile in theFolder.GetFiles())
            {
                filePart.Add(NextFile.FullName);
            }
        }

        /// <summary>
        /// Walks depth first: the folder's files, then each subfolder's path followed by its
        /// contents, so a parent always precedes its children in dirPart. The lists are shared by
        /// all recursive calls.
        /// </summary>
        internal static void GetDirectory(string path, ref List<string> dirPart, ref List<string> filePart)
        {
            GetFileName(path, ref dirPart, ref filePart);
            DirectoryInfo theFolder = new DirectoryInfo(path);
            foreach (DirectoryInfo NextFolder in theFolder.GetDirectories())
            {
                dirPart.Add(NextFolder.FullName);
                GetDirectory(NextFolder.FullName, ref dirPart, ref filePart);

            }
        }

        /// <summary>
        /// Removes temp files and folders created at least two whole days ago; a delete that fails
        /// is skipped.
        /// </summary>
        private static void CleanTemporaryDirectory()
        {
            List<string> dirPart = new List<string>();
            List<string> filePart = new List<string>();
            try
            {
                GetDirectory(SessionEx.TempDirectory, ref dirPart, ref filePart);
            }
            catch (Exception ex)
            {
                // A temp folder that cannot be had or read ends the walk; what was found is still
                // cleaned, and start-up goes on.
                ex.Data.Clear();
            }
            DateTime now = DateTime.Now;

            foreach (var path in filePart)
            {
                FileInfo fileInfo = new FileInfo(path);
                var timeSpan = fileInfo.CreationTime - now;
                // The span is negative for older items and Days truncates toward zero: created 50
                // hours ago gives -2.08 days, Days -2, deleted; 36 hours ago gives Days -1, kept.
                if (timeSpan.Days < -1)
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch (Exception ex)
                    {
                        ex.Data.Clear();
                    }
                }
            }

            // A parent is listed before its subfolders, so deleting it recursively removes them
            // too; their own later delete attempts throw and are absorbed below.
            foreach (var path in dirPart)
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                var timeSpan = dir.CreationTime - now;
                if (timeSpan.Days < -1)
                {
                    try
                    {
                        Directory.Delete(path, true);
                    }
                    catch (Exception ex)
                    {
                        ex.Data.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// NX runs this at start-up. Licence setup sits outside the try, so its exceptions escape;
        /// only an NXException turns into a return of 1.
        /// </summary>
        [NXOpen.StartupAttribute]
        public static int Reg()
        {
            LicManag.Initialize();

            int retValue = 0;
            try
            {
                UI theUI = UIEx.GetUI();
                Session theSession = SessionEx.GetSession();
                UFSession theUfSession = UFSession.GetUFSession();

                theSession.Parts.LoadOptions.UsePartialLoading = false;
                // Bound before cleanup and translation loading, so a later NXException still
                // leaves the menu wired to ActionCallback.
                theUI.MenuBarManager.AddMenuAction("GarviVio", ActionCallback);

                CleanTemporaryDirectory();
                SessionEx.LoadTranslationFile(theSession);
            }
            catch (NXException ex)
            {
                retValue = 1;
                ex.Data.Clear();
            }

            return retValue;
        }

        internal static int AdvancedFeatures(string buttonName)
        {
            // The licence check comes before the name match, so without either feature every
            // button reaching here, known or not, returns 1 and the caller shows the licence
            // message.
            if (!LicManag.Verify("BomBase") && !LicManag.Verify("DfBase"))
            {
                return 1;
            }

            switch (buttonName)
            {
                case "GarviVioAddPiecePart":
                    {
                        UIEx.ShowForm<GarviVioAddPiecePart>();
                        return 0;
                    }
                case "GarviVioBillOfMaterial":
                    {
                        UIEx.ShowForm<GarviVioBillOfMaterial>();
                        return 0;
                    }
                case "GarviVioPartAttribute":
                    {
                        UIEx.ShowForm<GarviVioPartAttribute>();
                        return 0;
                    }
                case "GarviVioCompareParts":
                    {
                        UIEx.ShowForm<GarviVioCompareParts>();
                        return 0;
                    }
                case "GarviVioTagEjector":
                    {
                        GarviVioTagEjector.Show_MY_TagEjector();
                        return 0;
                    }
                case "GarviVioEjectorPin":
                    {
                        GarviVioEjectorPin.Show_MY_EjectorPin();
                        return 0;
                    }
                case "GarviVioTagScrew":
                    {
                        UIEx.ShowForm<GarviVioTagScrew>();
                        return 0;
                    }
                default: { return -1; }
            }
        }

        private static int FreeFunction(string buttonName)
        {
            // An empty verified name ends handling with 0, so the caller neither tries licensed
            // features nor shows a message.
            buttonName = SessionEx.VerifyButtonName(buttonName);
            if (buttonName == "")
            {
                return 0;
            }

            switch (buttonName)
            {
                case "BomAbout":
                case "MyAbout":
                    {
                        // The version comes from the file version of the DLL in the user Startup
                        // folder.
                        var fv = FileVersionInfo.GetVersionInfo(SessionEx.AskUserPath("Startup", "GARVIVIO.dll"));
                        MyAbout.MyAboutShow($"{projectName} v{fv.FileVersion}", false);
                        break;
                    }
                case "OBRELINClientChat":
                    {
                        SessionEx.RunClientChat();
                        break;
                    }
                case "OBRELINModuleUpdate":
                    {
                        SessionEx.RunModuleUpdate();
                        break;
                    }
                case "GarviVioOpenHelpFolder":
                    {
                        Process.Start(SessionEx.AskUserPath("help"));
                        break;
                    }
                case "OBRELINDfOpenCurrentFolder":
                    {
                        SessionEx.OpenFolderInExplorer();
                        break;
                    }
                case "GarviVioRole":
                    {
                        UIEx.ShowForm<GarviVioRole>();
                        break;
                    }
                default: { return -1; }
            }

            return 0;
        }

        /// <summary>
        /// Each press is tried on free entries first and licensed ones second; Continue is returned
        /// in every case.
        /// </summary>
        public static NXOpen.MenuBar.MenuBarManager.CallbackStatus ActionCallback(NXOpen.MenuBar.MenuButtonEvent buttonEvent)
        {
            string buttonName = buttonEvent.ActiveButton.ButtonName;
            data = "9999";
            if (FreeFunction(buttonName) != 0)
            {
                if (AdvancedFeatures(buttonName) == 1)
                {
                    MessageBox.Show("该功能找不到有效授权！\r\n购买请打开【帮助】/【关于】菜单或联系我们：http://cad-tools.example");
                }
            }
            return NXOpen.MenuBar.MenuBarManager.CallbackStatus.Continue;
        }

        /// <summary>
        /// NX asks this when to unload the library; AtTermination keeps it and its static state
        /// loaded until the session ends, whatever the argument.
        /// </summary>
        internal static int GetUnloadOption(string arg)
        {
            return Convert.ToInt32(Session.LibraryUnloadOption.AtTermination);
        }
    }
}
