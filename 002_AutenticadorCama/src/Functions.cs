/*
 * Static helpers for a Windows Forms UI: they show open and save file dialogs and return the
 * chosen path, give the directory of the running executable, check whether a file exists, get and
 * set the selected tab of a TabControl, and parse hour text typed by the user into a DateTime. The
 * methods share no state and can be called in any order.
 */
using AutenticadorCama;
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Data.Common;
using System.Security;
using System.Windows.Forms;

namespace Integra
{
    /// <summary>
    /// Static helpers for file dialogs, tab selection and time parsing; the Firebird query and
    /// command-line helpers are in Program.cs.
    /// </summary>
    public static partial class Functions
    {

        /// <summary>
        /// Returns an empty string when the user cancels, so callers test for "" instead of null.
        /// GetFileNameToSave follows the same rule.
        /// </summary>
        public static string GetFileNameToOpen(string pattern)
        {
            string result="";
            OpenFileDialog pd = new OpenFileDialog();
            pd.Filter = pattern;
            if (pd.ShowDialog() == DialogResult.OK)
            {
                result = pd.FileName;
            }
            return result;
        }

        public static string GetFileNameToSave(string pattern)
        {

            string result = "";
            SaveFileDialog pd = new SaveFileDialog();
            pd.Filter = pattern;
            if (pd.ShowDialog() == DialogResult.OK)
            {
                result = pd.FileName;
            }
            return result;
        }

        public static string GetExePath()
        {
            // The trailing backslash lets callers append a bare file name, as the constructor of
            // ReconhecimentoRemoto does with "SwitchCV.ini".
            return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\";
        }

        public static bool FileExists(string FileName)
        {
            if (System.IO.File.Exists(FileName))
            {
                return true;
            }
            return false;
        }

        public static int GetSelectedTabIndex(ref TabControl tab)
        {
            TabPage aba = tab.SelectedTab;
            int result = tab.TabPages.IndexOf(aba);
            return result;
        }

        public static void SelectTabIndex(ref TabControl tab, int index)
        {
            // An index outside the TabPages collection throws ArgumentOutOfRangeException here;
            // nothing is caught.
            TabPage tabpage = tab.TabPages[index];
            tab.SelectedTab = tabpage;
        }

        public static DateTime GetTimeFromTextBoxControl(string textFieldContents)
        {
            bool error = false;
            DateTime result;
            // Colons are removed and the digits are left-padded to four, then read as HHMM. For
            // example, "9:05" becomes "905", then "0905", which gives hour 9 and minute 5.
            string horaStr = textFieldContents.Trim().Replace(":", "");
            if (horaStr.Length <= 4)
            {
                while (horaStr.Length < 4)
                {
                    horaStr = "0"+ horaStr;
                }
                try
                {
                    byte hora, minuto;
                    // Non-digit text makes Convert.ToByte throw, and the catch then returns
                    // midnight.
                    hora = Convert.ToByte(horaStr.Substring(0, 2));
                    minuto = Convert.ToByte(horaStr.Substring(2, 2));
                    if (hora > 24)
                    {
                        error = true;
                    }
                    if (minuto > 59)
                    {
                        error = true;
                    }
                    if (!error)
                    {
                        result = new DateTime(1988,8,1, hora, minuto, 0, 0);
                        return result;
                    }
                }
                catch
                {
                    result = new DateTime(1988, 8, 1, 0, 0, 0, 0);
                    return result;
                }
            }
            // Reached when the text has more than four digits or the range checks set error; every
            // failure gives midnight on the same fixed date.
            result = new DateTime(1988, 8, 1, 0, 0, 0, 0);
            return result;

        }
    }
}
