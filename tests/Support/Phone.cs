using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace ShopManager.Tests
{
    /// <summary>
    /// Runs the device stand-in as a user does: commands piped to it, one screen printed after each.
    /// Each phone keeps its own data folder, so a second Run is a restart of the same app.
    /// </summary>
    public class Phone
    {
        public string DataHome { get; } = Directory.CreateTempSubdirectory("shopmanager-test").FullName;
        public Dictionary<string, string> Environment { get; } = new Dictionary<string, string>();

        public Output Run(params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Device.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.Environment["XDG_DATA_HOME"] = DataHome;
            // The screens the tests read are in the invariant culture's formats.
            start.Environment["LC_ALL"] = "C.UTF-8";
            foreach (var pair in Environment)
                start.Environment[pair.Key] = pair.Value;
            using var process = Process.Start(start);
            var error = process.StandardError.ReadToEndAsync();
            foreach (var command in commands)
                process.StandardInput.WriteLine(command);
            process.StandardInput.Close();
            var text = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120000), "the device did not end");
            Assert.DoesNotContain("! app error", text);
            Assert.DoesNotContain("still busy", text);
            return new Output(text + error.Result);
        }

        /// <summary>
        /// Adds a shop through the menu and the app's own entry page, after dismissing the plugin
        /// update notice that the start may show for a shop added before; then runs the further commands.
        /// </summary>
        public Output AddShop(string url, string key, string choice = null, params string[] then)
        {
            var commands = new List<string> { "answer OK", "menu", "tap Shop hinzufügen", "type URL des Shopware-Shops " + url, "type API-Key " + key, "tap Verbindung prüfen" };
            if (choice != null)
                commands.Add("answer " + choice);
            commands.Add("tap Schließen");
            commands.AddRange(then);
            return Run(commands.ToArray());
        }

        public string Stored(string file) => File.ReadAllText(Path.Combine(DataHome, "ShopManager", file));
    }

    /// <summary>What the device printed: the start screen, then "> command" and the screen after it.</summary>
    public class Output
    {
        public string Text { get; }

        public Output(string text)
        {
            Text = text;
        }

        public string Last => After(null);

        /// <summary>The screen after the n-th command (1-based); 0 is the start.</summary>
        public string Step(int n) => ("\n" + Text).Split("\n> ")[n];

        /// <summary>The screen printed after the last command that starts with the given text.</summary>
        public string After(string command)
        {
            var start = command == null ? Text.LastIndexOf("\n> ") : Text.LastIndexOf("\n> " + command);
            Assert.True(command == null || start >= 0, "no command " + command);
            return start < 0 ? Text : Text.Substring(start + 1);
        }

        /// <summary>The title line of a screen.</summary>
        public static string Title(string screen)
        {
            return screen.Split('\n').First(l => l.StartsWith("=== "));
        }

        /// <summary>The screen line that starts with the given text.</summary>
        public static string Line(string screen, string start) => screen.Split('\n').Last(l => l.StartsWith(start));

        /// <summary>The number of the last element on the screen line that starts with the given text.</summary>
        public static string Number(string screen, string line)
        {
            var text = screen.Split('\n').Last(l => l.StartsWith(line));
            return text.Substring(text.LastIndexOf('[') + 1).Split(']')[0];
        }

        /// <summary>The whole numbers of a figure on the screen, e.g. "Bestellungen  8" gives 8.</summary>
        public static int Figure(string line, string name)
        {
            var at = line.IndexOf(name + "  ") + name.Length + 2;
            return int.Parse(new string(line.Substring(at).TakeWhile(c => char.IsDigit(c) || c == ',').Where(char.IsDigit).ToArray()));
        }

        /// <summary>The values of a chart's series, in column order.</summary>
        public static List<double> Points(string screen, string chart, int series)
        {
            var lines = screen.Split('\n');
            var at = Array.FindIndex(lines, l => l.StartsWith("chart " + chart));
            var line = lines.Skip(at + 1).First(l => l.StartsWith($"  {series} "));
            return line.Substring(line.IndexOf(':') + 1).Split(", ")
                .Select(p => double.Parse(p.Split('=').Last().Replace(",", ""), System.Globalization.CultureInfo.InvariantCulture)).ToList();
        }
    }
}
