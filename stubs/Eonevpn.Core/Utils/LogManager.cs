/*
 * Stand-in for the core library's log (Eonevpn.Core.Utils): time-stamped lines appended to a file a
 * day in a Logs folder beside the program.
 */
using System;
using System.IO;

namespace Eonevpn.Core.Utils
{
    public class LogManager
    {
        private readonly object _lock = new();

        public static LogManager Instance { get; } = new();

        public void Log(string message)
        {
            try
            {
                var folder = Path.Combine(AppContext.BaseDirectory, "Logs");
                lock (_lock)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(
                        Path.Combine(folder, $"{DateTime.Now:yyyyMMdd}.log"),
                        $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}{Environment.NewLine}");
                }
            }
            catch
            {
                // 로그를 남길 수 없으면 무시
            }
        }
    }
}
