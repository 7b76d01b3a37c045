using AutenticadorCama;
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Data.Common;
using System.Security;
using System.Windows.Forms;

namespace AutenticadorCama
{
    /// <summary>
    /// Static helpers for Firebird queries, file dialogs, tab selection, time parsing and
    /// command-line lookup.
    /// </summary>
    public static class Functions
    {

        /// <summary>
        /// Closes and disposes the reader and nulls the caller's variable, so repeated calls do
        /// nothing more. Returns false only if closing throws.
        /// </summary>
        public static bool CloseReader(ref FbDataReader reader)
        {

            try
            {
                if ((object)reader != null)
                {
                    reader.Close();
                    ((DbDataReader)reader).Dispose();
                }
                reader = null;
                return true;

            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// The caller owns the returned reader and must close it. With FecharReader true the query
        /// runs, the reader is closed right away and null is returned.
        /// </summary>
        public static FbDataReader ExecuteQuery(ref FbConnection connection, string queryString, bool FecharReader = false)
        {
            FbCommand cmd = new FbCommand(queryString, connection);
            // 3600 * 2 = 7200 seconds.
            cmd.CommandTimeout = 3600 * 2; // 2h
            FbDataReader result = cmd.ExecuteReader();
            if (FecharReader)
            {
                Functions.CloseReader(ref result);
                cmd.Dispose();
                return null;
            }
            return result;
        }

        /// <summary>
        /// Returns an empty string when the user cancels the dialog.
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
            // The trailing backslash lets callers append a bare file name.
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
            TabPage tabpage = tab.TabPages[index];
            tab.SelectedTab = tabpage;
        }

        /// <summary>
        /// Accepts "H:MM", "HHMM" or fewer digits; e.g. "9:5" becomes "95", is padded to "0095" and
        /// parses as 00:95, which fails the minute check. Any bad input gives midnight on the fixed
        /// date.
        /// </summary>
        public static DateTime GetTimeFromTextBoxControl(string textFieldContents)
        {
            bool error = false;
            DateTime result;
            string horaStr = textFieldContents.ToString().Trim().Replace(":", "");
            if (horaStr.Length <= 4)
            {
                // Left-pad with zeros so the first two digits are hours and the last two minutes,
                // e.g. "930" becomes "0930".
                while (horaStr.Length < 4)
                {
                    horaStr = "0"+ horaStr;
                }
                try
                {
                    byte hora, minuto;
                    hora = Convert.ToByte(horaStr.Substring(0, 2));
                    minuto = Convert.ToByte(horaStr.Substring(2, 2));
                    // Hour 24 passes this check, but the DateTime constructor then throws and the
                    // catch returns midnight.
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
                catch (Exception ex)
                {
                    result = new DateTime(1988, 8, 1, 0, 0, 0, 0); ;
                    return result;
                }
            }
            result = new DateTime(1988, 8, 1, 0, 0, 0, 0); ;
            return result;

        }
        /// <summary>
        /// Returns the index just after the matching argument, so the caller can read that
        /// argument's value. The match ignores case and surrounding spaces. Returns -1 when absent.
        /// </summary>
        public static int GetidxParam(string param)
        {
            var param2 = param.Trim().ToUpper();
            for (int i = 0; i < Environment.GetCommandLineArgs().Length; i++)
            {
                var arg = Environment.GetCommandLineArgs()[i].Trim().ToUpper();
                if (arg.Length >= param2.Length && arg.Equals(param2))
                {
                    return i + 1;
                }
            }
            return -1;
        }
    }
}
