using System;
using System.Collections.Generic;
using CustomControls;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Forms;
using Audio_Splitter;

namespace Audio_Splitter
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One entry per listed media control, rebuilt on each Split click so the worker thread
        /// reads a snapshot instead of touching UI controls.
        /// </summary>
        List<Audio_Split_Param> Split_Param;
        /// <summary>
        /// Resolved against the executable's folder, whatever the working directory.
        /// </summary>
        string DefaultFFMPEGpath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "support/ffmpeg.exe");
        /// <summary>
        /// Holds the most recent converter process; the worker uses it to wait for one chunk to
        /// finish before starting the next.
        /// </summary>
        Process splitPro = null;
        /// <summary>
        /// Replaced by a new thread on every Split click; this initial instance is never started,
        /// so Stop before any split aborts an unstarted thread.
        /// </summary>
        Thread ProcessThread = new Thread(threadStarter);
        /// <summary>
        /// Copied from the combo box on the UI thread because the worker thread cannot read the
        /// control directly.
        /// </summary>
        string TimespanFromComboBox = "";
        /// <summary>
        /// Loaded from user settings at construction, set by the Browse dialog, and taken from the
        /// text box on each Split click once Validation has passed.
        /// </summary>
        string DestinationFolder = Properties.Settings.Default.DestinationFolder;

        public MainWindow()
        {
            InitializeComponent();
            // Both tab headers are collapsed, so moving between tabs happens only through
            // SelectedIndex, as in ButtonGo_Click.
            tabItemMain.Visibility = System.Windows.Visibility.Collapsed;
            tabItemSplitter.Visibility = System.Windows.Visibility.Collapsed;

            textboxDestination.Text = DestinationFolder;

        }
        static void threadStarter()
        {
            
        }

        public void TrimMp3(string inputPath, string outputPath, TimeSpan? begin, TimeSpan? end)
        {
        }

        private void ButtonGo_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ButtonGo.Content = "Go";
        }

        private void ButtonGo_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ButtonGo.Content = "";
        }

        private void ButtonGo_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            TabControl.SelectedIndex = 1;
        }

        private void ButtonQuit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        private void MediaFilesLayer_Drop(object sender, System.Windows.DragEventArgs e)
        {
            labelInfo.Content = "media progress";
            List<string> droppedFilePaths = new List<string>();
            try
            {

                // A drop carrying no file list yields null here, and the resulting exception is
                // swallowed by the empty catch below.
                string[] fileList = (string[])e.Data.GetData(System.Windows.Forms.DataFormats.FileDrop);

                for (int i = 0; i < fileList.Length; i++)
                {
                    if (Directory.Exists(fileList[i]))
                    {
                        // Only the top level of a dropped folder is taken; subfolders are not
                        // searched.
                        droppedFilePaths.AddRange(Directory.GetFiles(fileList[i]));
                    }
                    else if (File.Exists(fileList[i]))
                    {
                        droppedFilePaths.Add(fileList[i]);
                    }
                }
                AddMediaControl(droppedFilePaths);
            }
            catch { }
        }

        void AddMediaControl(List<String> files)
        {
            int count = 0;

            foreach (String filename in files)
            {
                if (File.Exists(filename))
                {
                    if (IsMediaFile(filename))
                    {
                        var control = new mediaControl();
                        // The counter restarts at zero on each call, so controls from separate
                        // imports can share the same Name.
                        control.Name = "Control" + count;

                        control.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        control.VerticalAlignment = VerticalAlignment.Top;

                        // Long paths are shortened for display only; the full path stays in
                        // labelHideMedia, which is what the split reads.
                        if (filename.Length > 80)
                            control.label.Content = (filename.Substring(0, 80) + " . . .");
                        else 
                            control.label.Content = filename;
                        control.labelHideMedia.Content = filename;
                        control.checkBoxSelectmedia.IsChecked = true;
                        MediaFilesLayer.Children.Add(control);
                        count++;
                    }
                }
            }


        }

        static readonly string[] mediaExtensions = { ".WMA", ".AAC", ".FLAC", ".WAV", ".RA", ".MP2", ".OGG", ".M4A", ".AC3", ".MP3" ,".AU" };

        private static bool IsMediaFile(string path)
        {
            // The extension is upper-cased before lookup so ".mp3" and ".MP3" both match; a path
            // with no extension never matches.
            return -1 != Array.IndexOf(mediaExtensions,
                    System.IO.Path.GetExtension(path).ToUpperInvariant());
        }

        private void ButtonRemove_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Matches are collected first and removed afterwards, because removing from Children
            // while enumerating it throws.
            mediaControl[] selected_menu = new mediaControl[MediaFilesLayer.Children.Count];
            int count = 0;
            foreach (var item in MediaFilesLayer.Children)
            {
                mediaControl menu = (mediaControl)item;
                if (menu.checkBoxSelectmedia.IsChecked == true)
                {
                    selected_menu[count] = menu;
                    count++;
                }
            }
            // Slots after the last match stay null, hence the null check.
            for (int i = 0; i < selected_menu.Length; i++)
            {
                if (selected_menu[i] != null)
                    MediaFilesLayer.Children.Remove(selected_menu[i]);
            }
        }

        private void checkboxMediaSelection_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            foreach (var item in MediaFilesLayer.Children)
            {
                mediaControl menu = (mediaControl)item;
                menu.SelectAll();
            }
        }

        private void checkboxMediaSelection_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            foreach (var item in MediaFilesLayer.Children)
            {
                mediaControl menu = (mediaControl)item;
                menu.DeselectAll();
            }
        }

        private void ButtonClearList_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            mediaControl[] selected_menu = new mediaControl[MediaFilesLayer.Children.Count];
            int count = 0;
            foreach (var item in MediaFilesLayer.Children)
            {
                mediaControl menu = (mediaControl)item;
                selected_menu[count] = menu;
                count++;
            }
            for (int i = 0; i < selected_menu.Length; i++)
            {
                if (selected_menu[i] != null)
                    MediaFilesLayer.Children.Remove(selected_menu[i]);
            }
        }

        private void buttonBrowse_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Properties.Settings.Default.DestinationFolder = textboxDestination.Text = DestinationFolder = dialog.SelectedPath;
                Properties.Settings.Default.Save();
            }
        }

        private bool Validation()
        {
            // Only checked files count, so an empty list and a list with nothing checked both fail.
            if (MediaFilesLayer.Children.OfType<mediaControl>().All(menu => menu.checkBoxSelectmedia.IsChecked != true))
            {
                System.Windows.MessageBox.Show("No media selected", "media", MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                return false;
            }
            else if(!Directory.Exists(textboxDestination.Text))
            {
                System.Windows.MessageBox.Show("Set destination folder before spliting", "Destination folder", MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                return false;
            }
            return true;
        }

        private void buttonSpliter_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            labelInfo.Content = "media progress";

            if (!Validation())
                return;

            DestinationFolder = textboxDestination.Text;
            TimespanFromComboBox = comboBoxTimeSpan.Text;

            //ProgressBar defination

            progressbarMain.Minimum = 0;
            progressbarMain.Value = 0;
            // The maximum counts every file, but the worker advances this bar only for checked
            // ones, so it can finish short of full.
            progressbarMain.Maximum = MediaFilesLayer.Children.Count;

            Split_Param = new List<Audio_Split_Param>();

            foreach (var item in MediaFilesLayer.Children)
            {
                mediaControl menu = (mediaControl)item;

                Audio_Split_Param _Params = new Audio_Split_Param();
                _Params.mediaFileName = menu.labelHideMedia.Content.ToString();

                if (menu.checkBoxSelectmedia.IsChecked == true)
                    _Params.checkBoxSelectmedia = true;
                else
                    _Params.checkBoxSelectmedia = false;

                Split_Param.Add(_Params);
            }

            buttonSpliter.IsEnabled = false;
            buttonStop.IsEnabled = true;
            // PerformQue runs off the UI thread, so every control update inside it goes through
            // the Dispatcher.
            ProcessThread = new Thread(PerformQue);
            ProcessThread.Start();
        }

        public class SplitParam
        {
            public int SelectedTimeValue;
            public string format;

        }
        public void PerformQue()
        {
            
            TimeSpan UserDefinedSplitTime = new TimeSpan(0, 0, 0);
            TimeSpan FileInDur = new TimeSpan(0, 0, 0);
            SplitParam sp = GetTimespanFromComboBox();
            // A value of zero or a text with no known unit ending both land here, and nothing is
            // split.
            if (sp.SelectedTimeValue == 0 || sp.format == null)
            {
                System.Windows.MessageBox.Show("Timespan not in proper format", "Invalid Timespan", MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
            else
            {
                UserDefinedSplitTime = TimeSpanConversion(sp.SelectedTimeValue, sp.format);
                if (Directory.Exists(DestinationFolder))
                {
                    foreach (var item in Split_Param)
                    {
                        FileInfo fileInfo = new FileInfo(item.mediaFileName);
                        TimeSpan OutDur = new TimeSpan(0, 0, 0);

                        if (item.checkBoxSelectmedia)
                        {
                            String source = Cffmpeg.GetVideoInfoUsingFFMPEG(DefaultFFMPEGpath, item.mediaFileName);
                            string Duration = "";

                            // Takes the fixed-width "hh:mm:ss.ff" text after "Duration: " in the
                            // converter's report. A report without that marker, or with "N/A",
                            // fails to parse: the file is reported and gets no chunks.
                            try
                            {
                                Duration = source.Substring(source.IndexOf("Duration: ") + "Duration: ".Length, "00:00:00.00".Length);
                                FileInDur = StringToTimespan(Duration);
                            }
                            catch
                            {
                                System.Windows.MessageBox.Show("Cannot read the duration of " + item.mediaFileName, "Invalid media", MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                                FileInDur = new TimeSpan(0, 0, 0);
                            }

                            // Rounded up, so the last, shorter chunk is written too: a 95 s file
                            // cut every 30 s gives 3.17 and so 4 chunks.
                            int HowMuchChunks = Convert.ToInt32(Math.Ceiling(FileInDur.TotalSeconds / UserDefinedSplitTime.TotalSeconds));

                            // Always true on the worker thread, so the chunk bar is reset for each
                            // file.
                            if (!progressbarChunk.Dispatcher.CheckAccess())
                            {
                                progressbarChunk.Dispatcher.Invoke(new MethodInvoker(() => progressbarChunk.Value = 0));
                                progressbarChunk.Dispatcher.Invoke(new MethodInvoker(() => progressbarChunk.Minimum = 0));
                                progressbarChunk.Dispatcher.Invoke(new MethodInvoker(() => progressbarChunk.Maximum = HowMuchChunks));
                            }

                            // Chunks are numbered from 0, and the output keeps the source
                            // extension.
                            for (int i = 0; i < HowMuchChunks; i++)
                            {
                                string nameWithoutExtension = fileInfo.Name.Substring(0, fileInfo.Name.LastIndexOf("."));
                                string destinationPath = DestinationFolder + "\\" + nameWithoutExtension + "_chunk" + i + fileInfo.Extension;
                                // Only the very first chunk of a run takes this branch, since
                                // splitPro is never reset to null afterwards.
                                if (splitPro == null)
                                {
                                    Splitter("\"" + item.mediaFileName + "\"", destinationPath, OutDur, UserDefinedSplitTime, i);
                                    OutDur = OutDur + UserDefinedSplitTime;
                                }
                                else
                                {
                                    while (!splitPro.HasExited) ;
                                    // The spin loop just above exits only once the process has
                                    // ended, so this test is always true.
                                    if (splitPro.HasExited)
                                    {
                                        Splitter("\"" + item.mediaFileName + "\"", destinationPath, OutDur, UserDefinedSplitTime, i);
                                        OutDur = OutDur + UserDefinedSplitTime;
                                    }
                                    if (!progressbarChunk.Dispatcher.CheckAccess()) 
                                        progressbarChunk.Dispatcher.Invoke(new MethodInvoker(() => progressbarChunk.Value += 1));
                                }
                            }
                            if (!progressbarChunk.Dispatcher.CheckAccess()) 
                                progressbarChunk.Dispatcher.Invoke(new MethodInvoker(() => progressbarChunk.Value = progressbarChunk.Maximum));
                            if (!progressbarMain.Dispatcher.CheckAccess()) 
                                progressbarMain.Dispatcher.Invoke(new MethodInvoker(() => progressbarMain.Value += 1));
                        }
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Destination path is invalid", "Invalid Destination", MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                }
            }
            // Runs however the worker ends, giving control back to the Split button.
            if (!buttonSpliter.Dispatcher.CheckAccess())
            buttonSpliter.Dispatcher.Invoke(new MethodInvoker(() => buttonSpliter.IsEnabled = true));
            if (!buttonStop.Dispatcher.CheckAccess())
            buttonStop.Dispatcher.Invoke(new MethodInvoker(() => buttonStop.IsEnabled = false));
        }

        

        SplitParam GetTimespanFromComboBox()
        {
            SplitParam sParam = new SplitParam();
            try
            {
                // Only text that starts with "Split every" gets a number. Anything else leaves
                // SelectedTimeValue at 0, which the caller rejects.
                if (TimespanFromComboBox.StartsWith("Split every"))
                    sParam.SelectedTimeValue = Convert.ToInt32(Regex.Match(TimespanFromComboBox, @"\d+").Value.Trim());
            }
            catch
            {
                System.Windows.MessageBox.Show("Timespan not in proper format", "Invalid Timespan", MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
            // The unit is read from the end of the text, so "Split every 2 minutes" matches no
            // unit and leaves format null.
            if (TimespanFromComboBox.EndsWith("second"))
                sParam.format = "second";
            if (TimespanFromComboBox.EndsWith("minute"))
                sParam.format = "minute";
            if (TimespanFromComboBox.EndsWith("hour"))
                sParam.format = "hour";

            return sParam;
        }

        TimeSpan TimeSpanConversion(int value, string format)
        {
            TimeSpan UserDefinedSplitTime = new TimeSpan(0, 0, 0);
            if (format == "second")
            {
                UserDefinedSplitTime = new TimeSpan(0, 0, value);
            }
            else if (format == "minute")
            {
                UserDefinedSplitTime = new TimeSpan(0, value, 0);
            }
            else if (format == "hour")
            {
                UserDefinedSplitTime = new TimeSpan(value, 0, 0);
            }

            return UserDefinedSplitTime;
        }

        /// <summary>
        /// Fractional seconds are dropped: "00:03:25.48" becomes 3 min 25 s.
        /// </summary>
        TimeSpan StringToTimespan(string timeString)
        {
            int hh, mm;
            int ss = 0;

            string[] words = timeString.Split(':');
            hh = Convert.ToInt32(words[0]);
            mm = Convert.ToInt32(words[1]);

            string[] words2 = words[2].Split('.');
            ss = Convert.ToInt32(words2[0]);

            TimeSpan ts = new TimeSpan(hh, mm, ss);
            return ts;
        }

        private void buttonClose_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }

        private void buttonMinimize_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void buttonImportmedia_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            labelInfo.Content = "media progress";
            List<string> droppedFilePaths = new List<string>();

            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Multiselect = true;
            dlg.Filter = "Audio files|*.mp3;*.wma;*.aac;*.flac;*.wav;*.ra;*.mp2;*.ogg;*.m4a;*.ac3;*.au;|All files (*.*)|*.*";
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string[] fileList = dlg.FileNames;
                for (int i = 0; i < fileList.Length; i++)
                {
                    if (Directory.Exists(fileList[i]))
                    {
                        droppedFilePaths.AddRange(Directory.GetFiles(fileList[i]));
                    }
                    else if (File.Exists(fileList[i]))
                    {
                        droppedFilePaths.Add(fileList[i]);
                    }
                }
                AddMediaControl(droppedFilePaths);
            }
        }

        void Splitter(string Input, string Output, TimeSpan StartTime, TimeSpan ChunkLength, int count)
        {
            splitPro?.Dispose();
            splitPro = new Process();
            splitPro.StartInfo.CreateNoWindow = true;
            splitPro.StartInfo.UseShellExecute = false;
            splitPro.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            Cffmpeg.CheckExeFileExistance(DefaultFFMPEGpath);
            splitPro.StartInfo.FileName = DefaultFFMPEGpath;
            // The -ss option comes before -i, so the converter seeks the input before reading it.
            // -t takes the chunk's length. With -c copy the streams are copied without re-encoding.
            splitPro.StartInfo.Arguments = " -y -ss " + StartTime + " -i " + Input + " -t " + ChunkLength + " -c copy \"" + Output + "\"";
            splitPro.Start();
        }
        private void mainBorder_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove lets the borderless window be moved by its title bar. It needs the left
            // mouse button to be down, which holds inside this handler.
            base.OnMouseLeftButtonDown(e);
            this.DragMove();
        }

        private void labelWebLink_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Process.Start("http://www.sample-vendor.example");
        }

        private void buttonStopProcess_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (buttonStop.IsEnabled)
                buttonStop_Click(sender, e);
        }

        private void buttonStop_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Thread.Abort stops the worker thread, and a converter that is still running is killed.
            ProcessThread.Abort();
            if (splitPro != null && !splitPro.HasExited)
                splitPro.Kill();
            buttonStop.IsEnabled = false;
            buttonSpliter.IsEnabled = true;
            labelInfo.Content="Process Cancel by user";
            // Filling both bars signals that the batch has ended, even though not all chunks were
            // written.
            progressbarChunk.Value = progressbarChunk.Maximum;
            progressbarMain.Value = progressbarMain.Maximum ;
        }

 
    }
}
