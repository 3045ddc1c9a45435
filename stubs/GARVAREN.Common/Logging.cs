/*
 * Stand-in for the logging part of GARVAREN.Common, the maker's shared library that sits beside the
 * host. It hands every line on to NLog, writing one file a day under
 * %TEMP%\MechWorks_PDM\<app>\<yyyyMMdd>\<app>\, where the add-in's About package collects them.
 * The info/debug switches and the number of days to keep are saved in <app>.logsettings in %TEMP%.
 */
using System;
using System.IO;
using System.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace GARVAREN.Common.Logging
{
    /// <summary>
    /// Implements the logger over NLog. The constructor reads the INFO, DEBUG and DAYS lines and
    /// adds a file target whose rule starts at Error to Fatal. ApplyLevels then widens that rule to
    /// Trace when debug is on, to Info when only info is on, and otherwise leaves it at Error; it
    /// also rewrites the settings file. Each switch change goes through ApplyLevels, so it takes
    /// effect and is saved at once. An IOException while saving is ignored. TraceStart("A", "M", 1,
    /// "x") writes "A.M: start [1, x]", and only while debug is on. LogDays is only stored and
    /// saved here.
    /// </summary>
    public interface ILogger
    {
        int LogDays { get; }
        bool IsInfoEnabled();
        bool IsDebugEnabled();
        void SetLogDays(int days);
        void EnableInfoAndWarningLogging();
        void DisableInfoAndWarningLogging();
        void EnableDebugAndTraceLogging();
        void DisableDebugAndTraceLogging();
        void TraceStart(string className, string methodName, params object[] args);
        void TraceEnd(string className, string methodName, params object[] args);
        void WriteDebug(string message, string className = "", string methodName = "", params object[] args);
        void WriteInfo(string message, string className = "", string methodName = "", params object[] args);
        void WriteWarn(string message, string className = "", string methodName = "", params object[] args);
        void WriteError(string message, string className = "", string methodName = "", params object[] args);
        void WriteError(Exception ex, string message, string className = "", string methodName = "", params object[] args);
        void WriteFatal(string message, string className = "", string methodName = "", params object[] args);
        void WriteFatal(Exception ex, string message, string className = "", string methodName = "", params object[] args);
    }

    public class GARVAREN_Logger_NLOG : ILogger
    {
        private readonly Logger logger;
        private readonly LoggingRule rule;
        private readonly string settingsFile;
        private bool info = true;
        private bool debug = false;

        public int LogDays { get; private set; } = 7;

        public GARVAREN_Logger_NLOG(string appName)
        {
            settingsFile = Path.Combine(Path.GetTempPath(), appName + ".logsettings");
            if (File.Exists(settingsFile))
            {
                string[] values = File.ReadAllLines(settingsFile);
                info = values.Contains("INFO=1");
                debug = values.Contains("DEBUG=1");
                string days = values.FirstOrDefault(v => v.StartsWith("DAYS="));
                if (days != null && int.TryParse(days.Substring(5), out int d))
                {
                    LogDays = d;
                }
            }
            var target = new FileTarget(appName)
            {
                FileName = Path.Combine(Path.GetTempPath(), "MechWorks_PDM", appName, "${date:format=yyyyMMdd}", appName, appName + ".log"),
                Layout = "${longdate} ${level:uppercase=true} ${message}${onexception:${newline}${exception:format=tostring}}",
            };
            var config = LogManager.Configuration ?? new LoggingConfiguration();
            rule = new LoggingRule(appName, LogLevel.Error, LogLevel.Fatal, target);
            config.AddTarget(target);
            config.LoggingRules.Add(rule);
            LogManager.Configuration = config;
            logger = LogManager.GetLogger(appName);
            ApplyLevels();
        }

        public bool IsInfoEnabled() { return info; }
        public bool IsDebugEnabled() { return debug; }
        public void SetLogDays(int days) { LogDays = days; Save(); }
        public void EnableInfoAndWarningLogging() { info = true; ApplyLevels(); }
        public void DisableInfoAndWarningLogging() { info = false; ApplyLevels(); }
        public void EnableDebugAndTraceLogging() { debug = true; ApplyLevels(); }
        public void DisableDebugAndTraceLogging() { debug = false; ApplyLevels(); }

        private void ApplyLevels()
        {
            rule.SetLoggingLevels(debug ? LogLevel.Trace : info ? LogLevel.Info : LogLevel.Error, LogLevel.Fatal);
            LogManager.ReconfigExistingLoggers();
            Save();
        }

        private void Save()
        {
            try
            {
                File.WriteAllLines(settingsFile, new[] { "INFO=" + (info ? 1 : 0), "DEBUG=" + (debug ? 1 : 0), "DAYS=" + LogDays });
            }
            catch (IOException)
            {
            }
        }

        private static string Line(string message, string className, string methodName, object[] args)
        {
            string line = string.IsNullOrEmpty(className) ? message : className + "." + methodName + ": " + message;
            return args == null || args.Length == 0 ? line : line + " [" + string.Join(", ", args) + "]";
        }

        public void TraceStart(string className, string methodName, params object[] args) { logger.Trace(Line("start", className, methodName, args)); }
        public void TraceEnd(string className, string methodName, params object[] args) { logger.Trace(Line("end", className, methodName, args)); }
        public void WriteDebug(string message, string className = "", string methodName = "", params object[] args) { logger.Debug(Line(message, className, methodName, args)); }
        public void WriteInfo(string message, string className = "", string methodName = "", params object[] args) { logger.Info(Line(message, className, methodName, args)); }
        public void WriteWarn(string message, string className = "", string methodName = "", params object[] args) { logger.Warn(Line(message, className, methodName, args)); }
        public void WriteError(string message, string className = "", string methodName = "", params object[] args) { logger.Error(Line(message, className, methodName, args)); }
        public void WriteError(Exception ex, string message, string className = "", string methodName = "", params object[] args) { logger.Error(ex, Line(message, className, methodName, args)); }
        public void WriteFatal(string message, string className = "", string methodName = "", params object[] args) { logger.Fatal(Line(message, className, methodName, args)); }
        public void WriteFatal(Exception ex, string message, string className = "", string methodName = "", params object[] args) { logger.Fatal(ex, Line(message, className, methodName, args)); }
    }
}
