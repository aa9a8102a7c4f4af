// The example host: does NX's part for the plug-in and no more. It opens the part file named first, loads
// Startup/GARVIVIO.dll from the user folder, calls its [StartupAttribute] methods, presses each further argument as a
// menu button (its action looked up in Startup's menu files), and prints the display part's objects with their
// attributes. Dialogs read the user's actions from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NXOpen;
using NXOpen.UF;
using NXOpen.Utilities;

static class Host
{
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: Host.exe PART_FILE [BUTTON ...]   (the user folder: UGII_USER_DIR, else the parent of Host's folder)");
            return 2;
        }
        var root = Environment.GetEnvironmentVariable("UGII_USER_DIR");
        if (string.IsNullOrEmpty(root)) root = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));

        var session = Session.GetSession();
        session.Parts.OpenDisplay(args[0], out _);

        var plugin = Assembly.LoadFrom(Path.Combine(root, "Startup", "GARVIVIO.dll"));
        foreach (var method in plugin.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                                     .Where(m => m.GetCustomAttributes().Any(a => a.GetType().FullName == "NXOpen.StartupAttribute")))
            Console.WriteLine($"{method.DeclaringType}.{method.Name}() returned {method.Invoke(null, null)}");

        // Each button's action, as NX reads it from the menu files: BUTTON name ... ACTIONS action.
        var actions = new Dictionary<string, string>();
        string button = null;
        foreach (var line in Directory.GetFiles(Path.Combine(root, "Startup"), "*.men").SelectMany(File.ReadLines))
        {
            var words = line.Trim().Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2) continue;
            if (words[0] == "BUTTON") button = words[1].Trim();
            else if (words[0] == "ACTIONS" && button != null) actions[button] = words[1].Trim();
        }

        foreach (var name in args.Skip(1))
        {
            Console.WriteLine($"-- {name}");
            if (!actions.TryGetValue(name, out var action)) Console.WriteLine($"No button {name} in the menu files");
            else
            {
                try { UI.GetUI().MenuBarManager.PressButton(name, action); }
                catch (Exception ex) { Console.WriteLine($"{name}: {ex.GetBaseException().GetType().Name}: {ex.GetBaseException().Message}"); }
            }
        }

        var part = session.Parts.Display;
        Console.WriteLine($"-- display part {part.FullPath}");
        Print(part, "part");
        var uf = UFSession.GetUFSession();
        for (var tag = uf.Obj.CycleAll(part.Tag, Tag.Null); tag != Tag.Null; tag = uf.Obj.CycleAll(part.Tag, tag))
            Print((NXObject)NXObjectManager.Get(tag), NXObjectManager.Get(tag).GetType().Name);
        return 0;
    }

    static void Print(NXObject obj, string kind)
    {
        Console.WriteLine($"{kind} {obj.Name}".TrimEnd());
        foreach (var a in obj.GetUserAttributes())
            Console.WriteLine($"  {a.Title}{(a.Array ? $"[{a.ArrayElementIndex}]" : "")} = {(a.Type == NXObject.AttributeType.Integer ? a.IntegerValue.ToString() : a.StringValue)}");
    }
}
