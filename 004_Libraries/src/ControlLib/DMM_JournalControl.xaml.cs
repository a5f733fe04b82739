/*
 * Logs formatted messages to a grid, newest first, and appends them to a per-day text file. Write
 * formats the message, falling back to a raw dump if formatting throws, inserts a row at the top,
 * and trims the grid. It then appends to Logs\Journal\yyyyMMdd.txt under the app data folder,
 * deleting files in that folder created more than seven days ago. Errors from the grid or the file
 * are swallowed, so logging never throws to the caller.
 */
#region IMPORTS
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ClassLib.Core;
#endregion IMPORTS

namespace ControlLib
{
    /// <summary>
    /// One grid row: the local time of the write and the formatted text.
    /// </summary>
    public class JournalRow
    {
        public DateTime     Time
        { get; set; }

        public string       Message
        { get; set; }

        public JournalRow()
        {

        }
    }

    /// <summary>
    /// Interaction logic for JournalControl.xaml
    /// </summary>
    public partial class JournalControl : UserControl
    {
        private const int   MAX_ROWS = 1024;
        public JournalControl()
        {
            InitializeComponent();
            // High tracing on the row generator makes WPF report item container diagnostics to the
            // trace output.
            PresentationTraceSources.SetTraceLevel(JournalDG.ItemContainerGenerator, PresentationTraceLevel.High);

            // deselect by default, since WPF default behavior
            // when setting focus is to select the first item in the list!
            JournalDG.UnselectAll();
            JournalDG.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        public void Clear()
        {
            JournalDG.Items.Clear();
        }

        public void Write(string format, params object[] args)
        {
            string mess;
            try
            {
                mess = string.Format(format, args);
            }
            catch
            {
                // Example: format "{1}" with the single argument "a" gives " *** Write() format
                // exception: {1}, 1; a; ".
                mess = string.Format(" *** Write() format exception: {0}, {1}; ", format == null ? "" : format, args == null ? 0 : args.Length);
                foreach(var obj in args ?? new object[0])
                    mess += obj + "; ";
            }
            var row = new JournalRow()
            {
                Time = DateTime.Now,
                Message = mess
            };

            // To journal
            try
            {
                // Inserting at index 0 keeps the newest message on top, so trimming removes the
                // oldest row from the end.
                JournalDG.Items.Insert(0, row);
                ReduceRows();
            }
            catch { }
            // To file
            try
            {
                var fi = new FileInfo(CAppSettings.AppDataFolder + "Logs\\Journal\\" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
                fi.Directory.Create();

                // Deletes files older than 1 week
                var files = Directory.GetFiles(fi.DirectoryName);
                // Old files are pruned by creation time on every write, not once per day.
                foreach (var file in files)
                    if (File.GetCreationTime(file) < DateTime.Now.AddDays(-7))
                        File.Delete(file);
                
                var sw = File.AppendText(fi.FullName);
                // Each line is the time of day, a tab, then the message; the date is carried by
                // the file name.
                sw.WriteLine(DateTime.Now.ToString("HH:mm:ss") + "\t" + mess);
                sw.Close();
            }
            catch { }
        }

        private void ReduceRows()
        {
            var total = JournalDG.Items.Count;
            // Removes at most one row per call; because each Write adds one row, reaching 1024
            // drops back to 1023, which keeps the grid below MAX_ROWS.
            if (total < MAX_ROWS) return;
            JournalDG.Items.RemoveAt(total - 1);
        }
    }
}
