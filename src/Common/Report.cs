/*
 * Builds a plain-text report in memory from titles, free text and a block of system information,
 * then writes it to a file named with the local time in the settings folder. Text is assembled
 * with \n line ends, which FileOut converts to the platform line ending.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Common
{
    // エラーレポート
    public class Report
    {
        private readonly StringBuilder text = new StringBuilder();

        public void AddTitle(string title)
        {
            text.Append("==== ");
            text.Append(title);
            // Example: AddTitle("Error") appends "==== Error ====" followed by a blank line.
            text.Append(" ====\n\n");
        }

        public void AddText(string str)
        {
            text.Append(str);
        }

        public void AddSystemInfo()
        {
            text.Append("System Information:\n");
            text.Append("OS Version       : " + Environment.OSVersion.ToString() + "\n");
            text.Append("CLR Version      : " + Environment.Version.ToString() + "\n");
            text.Append("Is 64-Bit OS     : " + Environment.Is64BitOperatingSystem.ToString() + "\n");
            text.Append("Is 64-Bit Process: " + Environment.Is64BitProcess.ToString() + "\n");
            text.Append("Processor Count  : " + Environment.ProcessorCount.ToString() + "\n");
            text.Append("Working Set      : " + Environment.WorkingSet.ToString() + "\n");
            text.Append("Assembly Version : " + Assembly.GetExecutingAssembly().GetName().Version.ToString() + "\n");
        }

        // 設定フォルダに書き出してそのパスを返す。書けなければ null
        public string FileOut()
        {
            try
            {
                // Config.Init must have set the settings folder; otherwise Path.Combine throws,
                // the failure is logged and null is returned.
                string path = Path.Combine(Config.v.SettingDirectoryPath, "Report_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt");
                File.WriteAllText(path, text.ToString().Replace("\n", Environment.NewLine), new UTF8Encoding(false));
                return path;
            }
            catch (Exception ex)
            {
                SysLog.WriteError(this, ex.ToString(), "FileOut");
            }
            return null;
        }
    }
}
