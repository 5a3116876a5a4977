using System;
using System.IO;

namespace ServerTest
{
    /// <summary>
    /// The client's log file: client-(process id).log in the temporary folder.
    /// </summary>
    public class FileWriter
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), "client-" + Environment.ProcessId + ".log");

        public void Write(string text)
        {
            lock (this)
            {
                File.AppendAllText(path, text);
            }
        }
    }
}
