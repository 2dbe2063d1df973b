/*
 * A stand-in for the setup engine: the product's own installer program, which can't be had here.
 * It reads the switches that InstallerUi.Start writes, appends its stages to the status log named
 * by PINTIME_SETUP_STATUS, and places or removes the app binary (a copy of this program) and plain
 * shortcut files. Started without /PINTIME_BACKEND, as the installed app, it only exits 0.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace PinTime.Setup.Stubs
{
    internal static class SetupEngine
    {
        private const int FilesBusyExitCode = 0xDEB0;

        /// <summary>
        /// The folder comes last and unquoted, so it is the rest of the line and may hold spaces.
        /// </summary>
        private static readonly Regex Switches = new Regex(
            @"^/S /NS( /UPDATE)? /PINTIME_BACKEND /PINTIME_LANG=\d+ /PINTIME_DESKTOP=([01])" +
            @" /PINTIME_STARTMENU=([01]) /PINTIME_STARTUP=([01]) /PINTIME_PURGE=([01]) (/D=|_\?=)(.+)$");

        private static int Main(string[] args)
        {
            // The raw command line, not the split args, keeps a folder's runs of spaces as they are.
            string line = Environment.CommandLine;
            line = line.Substring(line.IndexOf(" /S /NS", StringComparison.Ordinal) + 1);
            if (Array.IndexOf(args, "/PINTIME_BACKEND") < 0) return 0;
            Match match = Switches.Match(line);
            if (!match.Success) return 87;
            bool uninstall = match.Groups[6].Value == "_?=";
            string directory = match.Groups[7].Value;
            string roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Per-user Start menu and Startup folders, named from the roaming folder so that the
            // same paths also come out under Mono.
            string startMenu = Path.Combine(roaming, "Microsoft", "Windows", "Start Menu", "Programs");
            string[] shortcuts = {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "PinTime.url"),
                Path.Combine(startMenu, "PinTime.url"),
                Path.Combine(startMenu, "Startup", "PinTime.url") };
            Stage("files");
            try
            {
                if (uninstall)
                {
                    foreach (string shortcut in shortcuts)
                        if (File.Exists(shortcut)) File.Delete(shortcut);
                    if (Directory.Exists(directory)) Directory.Delete(directory, true);
                    string data = Path.Combine(Environment.GetFolderPath(
                        Environment.SpecialFolder.LocalApplicationData), "Pintime");
                    if (match.Groups[5].Value == "1" && Directory.Exists(data))
                        Directory.Delete(data, true);
                }
                else
                {
                    Directory.CreateDirectory(directory);
                    string binary = Path.Combine(directory, "PinTimeApp.exe");
                    File.Copy(Assembly.GetExecutingAssembly().Location, binary, true);
                    for (int i = 0; i < shortcuts.Length; i++)
                    {
                        if (match.Groups[i + 2].Value != "1") continue;
                        Directory.CreateDirectory(Path.GetDirectoryName(shortcuts[i]));
                        File.WriteAllText(shortcuts[i], "[InternetShortcut]\r\nURL=" +
                            new Uri(binary).AbsoluteUri + "\r\n", Encoding.ASCII);
                    }
                }
            }
            catch (IOException) { return FilesBusyExitCode; }
            catch (UnauthorizedAccessException) { return FilesBusyExitCode; }
            Stage("finish");
            return 0;
        }

        /// <summary>
        /// Appends "stage NAME" with CRLF, sharing the file with the window that reads it.
        /// </summary>
        private static void Stage(string name)
        {
            string path = Environment.GetEnvironmentVariable("PINTIME_SETUP_STATUS");
            if (string.IsNullOrEmpty(path)) return;
            using (FileStream file = new FileStream(path, FileMode.Append, FileAccess.Write,
                FileShare.ReadWrite | FileShare.Delete))
            {
                byte[] row = Encoding.ASCII.GetBytes("stage " + name + "\r\n");
                file.Write(row, 0, row.Length);
            }
        }
    }
}
