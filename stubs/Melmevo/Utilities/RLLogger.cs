// Stand-in for Melmevo.Utilities' RLLogger: a plain log file under %LocalAppData%\Melmevo\Logs, rolled over at a size.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Melmevo.Utilities
{
    public interface ILogProvider
    {
        string Describe(Exception exception);
    }

    public sealed class RLLogger
    {
        private static readonly RLLogger Instance = new RLLogger();
        private readonly object sync = new object();
        private readonly List<ILogProvider> providers = new List<ILogProvider>();
        private string logFile;
        private bool enabled = true;
        private long maximumBytes = 1024 * 1024;
        private bool echoToDebug;

        private RLLogger()
        {
            logFile = LogPath(Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName));
        }

        public static RLLogger GetLogger()
        {
            return Instance;
        }

        public void AddProvider(ILogProvider provider)
        {
            lock (sync)
            {
                providers.Add(provider);
            }
        }

        public void Initialize(string applicationName, bool enabled, int maximumSizeKb, bool echoToDebug)
        {
            lock (sync)
            {
                logFile = LogPath(applicationName);
                this.enabled = enabled;
                maximumBytes = maximumSizeKb * 1024L;
                this.echoToDebug = echoToDebug;
            }
        }

        public void LogUnhandledExceptions()
        {
            AppDomain.CurrentDomain.UnhandledException += (s, e) => LogException(e.ExceptionObject as Exception, true);
            TaskScheduler.UnobservedTaskException += (s, e) => LogException(e.Exception, false);
        }

        public void LogException(Exception exception, bool isFatal)
        {
            if (exception == null)
            {
                return;
            }
            List<ILogProvider> current;
            lock (sync)
            {
                current = providers.ToList();
            }
            var text = current.Any() ? string.Join(Environment.NewLine, current.Select(p => p.Describe(exception))) : exception.ToString();
            Write(isFatal ? "FATAL" : "ERROR", text);
        }

        public void LogMessage(string message)
        {
            Write("INFO", message);
        }

        private static string LogPath(string applicationName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Melmevo", "Logs", applicationName + ".log");
        }

        private void Write(string level, string message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}{Environment.NewLine}";
            lock (sync)
            {
                if (echoToDebug)
                {
                    Debug.Write(line);
                }
                if (!enabled)
                {
                    return;
                }
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(logFile));
                    if (File.Exists(logFile) && new FileInfo(logFile).Length > maximumBytes)
                    {
                        File.Move(logFile, Path.ChangeExtension(logFile, ".old.log"), true);
                    }
                    File.AppendAllText(logFile, line);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
