/*
 * Dialog for a black box archive that has just been saved. On opening, it adds the application's
 * log files and a readme to the archive, then lets the user send the archive, send another archive
 * they choose, save a copy elsewhere, or close. The note typed in noteTextBox becomes readme.txt,
 * and SaveNote writes it into the archive before _fileName is sent or copied. Sending uses report
 * settings from GeneralProperties and a license code; if the code cannot be read, the error
 * message is sent in its place.
 */
using Ionic.Zip;
using Microsoft.Win32;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.NAVIS.BugReporter;
using WELNEVEL.NAVIS.Commons;
using WELNEVEL.SystemEx;
using System.IO;
using System.Windows;
using WELNEVEL.SystemEx.Localization;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin
{
    /// <summary>
    /// Interaction logic for BlackBoxSaveWindow.xaml
    /// </summary>
    public partial class BlackBoxSaveWindow : Window
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private string _fileName;

        public BlackBoxSaveWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Logs are added before the window is shown, so readme.txt first holds whatever
        /// noteTextBox contains after InitializeComponent; errors reading or saving the archive
        /// leave the constructor.
        /// </summary>
        public BlackBoxSaveWindow(string fileName) :
            this()
        {
            _fileName = fileName;

            // Save lOgs into the archive
            this.SaveLogs();
        }

        /// <summary>
        /// Save lOgs into the archive
        /// </summary>
        /// <param name="fileName">File name of new archive. If is null then the same file will be rewritten.</param>
        private void SaveLogs(string fileName = null)
        {
            List<string> files = new List<string>();
            NLog.Config.LoggingConfiguration logConfig = LogManager.Configuration;
            foreach (var nt in logConfig.ConfiguredNamedTargets)
            {
                if (nt is NLog.Targets.FileTarget)
                {
                    var fileTarget = nt as NLog.Targets.FileTarget;
                    // Flushing first puts the latest log lines into the files on disk before they
                    // are copied.
                    fileTarget.Flush(ex => { });

                    // Rendering with a null event turns the configured name into a path; every
                    // file in that folder whose path starts with it, such as a rotated copy, is
                    // taken too.
                    var fullPath = Path.GetFullPath(fileTarget.FileName.Render(LogEventInfo.CreateNullEvent()));

                    // Get FileName
                    files.AddRange(Directory.EnumerateFiles(Path.GetDirectoryName(fullPath), "*", SearchOption.TopDirectoryOnly).
                        Where(f => f.StartsWith(fullPath)));
                }
            }
            // Keeps one copy of each path when several targets resolve to the same files.
            files = files.GroupBy((s) => s).Select(s => s.Key).ToList();

            // Insert notes and logs into the archive
            using (var zos = ZipFile.Read(_fileName))
            {
                zos.AddEntry("readme.txt", noteTextBox.Text);
                zos.Comment = "This archive has been modified from its original version. The description and application logs has been added.";
                zos.AddFiles(files, true, "");

                if (fileName == null)
                    zos.Save();
                else
                    zos.Save(fileName);
            }
        }

        /// <summary>
        /// Save the note into the archive, as the user has typed it
        /// </summary>
        private void SaveNote()
        {
            using (var zos = ZipFile.Read(_fileName))
            {
                // UpdateEntry replaces the readme.txt added by SaveLogs rather than adding a
                // second entry.
                zos.UpdateEntry("readme.txt", noteTextBox.Text);
                zos.Save();
            }
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens in the folder of the current archive and returns null when the dialog is
        /// cancelled.
        /// </summary>
        private string SelectBBFile()
        {
            using (System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog())
            {
                ofd.InitialDirectory = Path.GetDirectoryName(_fileName);
                ofd.Multiselect = false;
                ofd.RestoreDirectory = true;
                ofd.Filter = ATranslator<TH>.Localise(TH.C_ZIP_FILTER);

                System.Windows.Forms.DialogResult res = ofd.ShowDialog();
                if (res == System.Windows.Forms.DialogResult.OK)
                {
                    return ofd.FileName;
                }

                return null;
            }
        }

        private void previousSendToBtn_Click(object sender, RoutedEventArgs e)
        {
            //load license number in try - catch block - if we are unable to get license number we will send the error message
            string licenseCode = "?";
            string bbFile = SelectBBFile();

            if (bbFile == null)
                return;

            try
            {
                LicenseManager tmp = LicenseManager.Instance;

                licenseCode = tmp.LicenseCode;
            }
            catch (Exception excp)
            {
                // The error text is sent in place of the code, so a report still goes out without
                // a license.
                licenseCode = excp.Message;
            }

            string uri = APluginProperties<GeneralProperties>.Instance.RedmineUri;
            string prefix = APluginProperties<GeneralProperties>.Instance.RedmineProjectIdentifier;
            string username = APluginProperties<GeneralProperties>.Instance.RedmineBBReporter;
            string password = APluginProperties<GeneralProperties>.Instance.RedminePasswd;

            // The chosen archive is sent as it is; the note goes along as report text but is not
            // written into that file.
            Reporter.SendReport(uri, prefix, username, password, licenseCode, noteTextBox.Text, bbFile, false);

            Close();
        }

        private void sendToBtn_Click(object sender, RoutedEventArgs e)
        {
            //load license number in try - catch block - if we are unable to get license number we will send the error message
            string licenseCode = "?";

            try
            {
                LicenseManager tmp = LicenseManager.Instance;

                licenseCode = tmp.LicenseCode;
            }
            catch (Exception excp)
            {
                licenseCode = excp.Message;
            }

            string uri = APluginProperties<GeneralProperties>.Instance.RedmineUri;
            string prefix = APluginProperties<GeneralProperties>.Instance.RedmineProjectIdentifier;
            string username = APluginProperties<GeneralProperties>.Instance.RedmineBBReporter;
            string password = APluginProperties<GeneralProperties>.Instance.RedminePasswd;

            // The archive is updated first, so the sent file carries the current note.
            SaveNote();
            Reporter.SendReport(uri, prefix, username, password, licenseCode, noteTextBox.Text, _fileName, false);

            Close();
        }

        private void saveAsBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog sad = new SaveFileDialog();
                sad.FileName = Path.GetFileNameWithoutExtension(_fileName);
                sad.DefaultExt = ".zip";
                sad.Filter = ATranslator<TH>.Localise(TH.C_ZIP_FILTER);
                sad.OverwritePrompt = true;

                if (sad.ShowDialog() == true)
                {
                    // File.Copy without overwrite fails on an existing file, so the file the user
                    // agreed to overwrite is deleted first.
                    if (File.Exists(sad.FileName))
                    {
                        File.Delete(sad.FileName);
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(sad.FileName));

                    SaveNote();
                    File.Copy(_fileName, sad.FileName);

                    Close();
                }
            }
            catch (Exception ex)
            {
                // On any error the window stays open and shows the message with its stack trace.
                MessageBox.Show("Error: " + ex.Message + "\n\nStacktrace:\n" + ex.StackTrace, "Error");
            }
        }
    }
}
