using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CefSharp.WinForms;
using log4net.Appender;
using log4net.Config;
using Newtonsoft.Json;
using SelraRen.DTOs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelraRen.Tests
{
    /// <summary>
    /// Runs the forms on the test's own thread: shows them, pumps their messages and writes their
    /// control files, as the program and its user would.
    /// </summary>
    internal static class Ui
    {
        public static readonly string Folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            Constants.PublisherName, Constants.ChromeLauncherFilesFolderName);

        public static readonly MemoryAppender Log = new MemoryAppender();

        static Ui()
        {
            BasicConfigurator.Configure(Log);
            Directory.CreateDirectory(Folder);
        }

        public static BrowserForm Show(MclPlaylistDTO playlist)
        {
            var form = new BrowserForm(playlist);
            form.Show();
            Pump(() => Panes(form).All(pane => pane.GetBrowserHost() != null));
            return form;
        }

        /// <summary>A form watching a fresh control file, which is returned in <paramref name="path"/>.</summary>
        public static BrowserForm ShowWatching(MclPlaylistDTO playlist, out string path)
        {
            playlist.File = Guid.NewGuid().ToString("N");
            path = Path.Combine(Folder, playlist.File);
            File.WriteAllText(path, JsonConvert.SerializeObject(playlist));
            return Show(playlist);
        }

        public static void Write(string path, object playlistOrText)
        {
            File.WriteAllText(path, playlistOrText as string ?? JsonConvert.SerializeObject(playlistOrText));
        }

        /// <summary>Pumps messages until the condition holds or the time runs out; returns the condition.</summary>
        public static bool Pump(Func<bool> until, int milliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!until() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return until();
        }

        public static void Wait(int milliseconds) => Pump(() => false, milliseconds);

        public static TableLayoutPanel Grid(Form form) => form.Controls.OfType<TableLayoutPanel>().Last();

        public static List<ChromiumWebBrowser> Panes(Form form) =>
            Grid(form).Controls.OfType<ChromiumWebBrowser>().ToList();
    }
}
