/*
 * Drives an error dialog that offers to upload the current log file. Init sizes and centres the
 * dialog over the main window and labels its three buttons by whether a log file name is set, and
 * SetDesc writes the matching prompt. SystemFailureSend posts the log, then relabels the dialog to
 * show a reference number. The static logSent and logNum fields, set by a successful send, switch
 * SecondButton from opening the log to copying that number.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Controls;
using static ModInstallerData.Logging;
using ModInstallerData;


namespace ModInstallerData2
{
    public class SystemFailureHelper
    {
        public static string sendingHeader = "SENDING THE LOG";
        public static string sendingDesc = "Please wait...";

        private static string logNum;

        //SEND LOG

        public async static void SystemFailureSend(object header, TextBlock desc, Button button_1, Button button_2, Button button_3, Window sendingWindow)
        {
            // Calling this again after a send, or when no log name is set, ends the process at
            // once.
            if (logSent || Logging.logName == "") Process.GetCurrentProcess().Kill();
            try
            {
                // Current UTC time in Unix milliseconds becomes the reference number the user
                // quotes.
                logNum = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeMilliseconds().ToString();
                sendingWindow.Show();

                using var client = new HttpClient();
                // Two form parts: the number as field "logNum" and the raw log bytes as "file".
                using var content = new MultipartFormDataContent
                {
                    { new StringContent(logNum),"logNum" },
                        {new ByteArrayContent(File.ReadAllBytes(Logging.logName)) , "file", "file" }
                };
                using var result = await client.PostAsync("https://logs.example/logs/logs.php", content);
                // A non-success status throws, which lands in the catch below and kills the
                // process.
                result.EnsureSuccessStatusCode();
                sendingWindow.Close();
                logSent = true;
                // Exact type checks, so a subclass of TextBlock or Button gets no label.
                if (header.GetType() == typeof(TextBlock)) ((TextBlock)header).Text = "LOG SENT";
                if (header.GetType() == typeof(Button)) ((Button)header).Content = "LOG SENT";
                desc.Text = "Thank you for sending the log. Please use this number when you write to the author:" + Environment.NewLine + logNum;
                button_1.Content = "CLOSE";
                button_2.Content = "COPY THE NUMBER";
                button_3.Visibility = Visibility.Hidden;
            }
            catch (Exception e)
            {
                Logging.Write("There was a problem with sending the log!" + SharedFunctions.devNote + e.ToString(), false);
                Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Set only after a successful upload; SecondButton reads it.
        /// </summary>
        private static bool logSent = false;
        public static void SetDesc(TextBlock desc, string d)
        {
            if (Logging.logName == "")
            {
                desc.Text = "Please contact the author of Mod Installer." + Environment.NewLine + d;
                return;
            }
            desc.Text = "Please contact the author of Mod Installer. Would you like to send the log file to the author?" + Environment.NewLine + d;
        }

        public static void Init(Window wnd, GameType gameType, Button button_1, Button button_2, Button button_3)
        {
            Window mainWindow = System.Windows.Application.Current.MainWindow;
            if (gameType == GameType.MM7 || gameType == GameType.MM6 || gameType == GameType.MM8)
            {
                wnd.Height = mainWindow.Height;
                wnd.Width = mainWindow.Width;
            }
            else
            {
                // For example, a main height of 800 gives 500 high by about 1272.7 wide.
                wnd.Height = mainWindow.Height - 300;
                wnd.Width = wnd.Height * 2.5454;
            }
            // Centres over the main window: a 1600-wide main window at Left 100 with a 1272.7-wide
            // dialog gives Left about 263.65.
            wnd.Left = mainWindow.Left + (mainWindow.Width - wnd.Width) / 2;
            wnd.Top = mainWindow.Top + (mainWindow.Height - wnd.Height) / 2;
            if (Logging.logName == "")
            {
                button_1.Content = "CLOSE";
                button_2.Visibility = Visibility.Hidden;
                button_3.Visibility = Visibility.Hidden;
            }
            else
            {
                button_1.Content = "YES, SEND THE LOG";
                button_2.Content = "VIEW THE LOG";
                button_3.Content = "DO NOTHING AND CLOSE";
            }
        }

        /// <summary>
        /// Before sending, opens the log in Notepad; after, copies logNum.
        /// </summary>
        public static void SecondButton()
        {
            if (logSent)
                Clipboard.SetText(logNum);
            else
                Process.Start("notepad.exe", new[] { Logging.logName });
        }
    }
}
