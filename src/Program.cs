using System;
using System.IO;
using System.Windows.Forms;
using log4net.Config;
using Newtonsoft.Json;
using SelraRen.DTOs;

namespace SelraRen
{
    internal static class Program
    {
        /// <summary>
        /// Starts on the playlist control file named by the first argument, which lies in
        /// CommonApplicationData/PublisherName/ChromeLauncherFilesFolderName.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            BasicConfigurator.Configure();
            var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                Constants.PublisherName, Constants.ChromeLauncherFilesFolderName, args[0]);
            var playlist = JsonConvert.DeserializeObject<MclPlaylistDTO>(File.ReadAllText(filePath));
            playlist.File = args[0];
            Application.Run(new BrowserForm(playlist));
        }
    }
}
