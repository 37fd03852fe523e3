/*
 * Sets up a process-wide Serilog file logger and exposes static shortcuts to it for the Debug,
 * Information, Warning, Error and Fatal levels. InitLogger replaces the global Log.Logger, and
 * every wrapper reads that global on each call, so a call made before InitLogger goes to Serilog's
 * default logger, which discards events. Calling InitLogger again swaps the logger for later
 * calls. Each level offers the same eight overloads, mirroring Serilog's own: template only, one
 * or two typed values, a params array, and those four again with an exception.
 */
using System;
using System.IO;
using Serilog;
using Serilog.Events;

namespace Fenvalio.Helper
{
    class Logger
    {
        /// <summary>
        /// Events below level are filtered out for the whole process, since this configuration
        /// becomes the single shared logger.
        /// </summary>
        public static void InitLogger(LogEventLevel level)
        {
            // The file sits in the current user's temp folder under one fixed name.
            var logPath = Path.Combine(Path.GetTempPath(), "Fenvalio.log");
            // Daily rolling makes Serilog insert the date into the file name before the extension,
            // and rolling on the 1 GiB limit adds a numbered suffix to further files of the same
            // day. The retention limit counts files, not days, so days that roll on size shorten
            // the kept history below 31 days. The template writes the timestamp with milliseconds
            // and offset, a three-letter level, the rendered message with literal strings
            // unquoted, and then any exception.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Is(level)
                .WriteTo.File(
                    logPath,
                    rollingInterval: RollingInterval.Day,
                    fileSizeLimitBytes: 1 * 1024 * 1024 * 1024,  // 1 GB
                    rollOnFileSizeLimit: true,
                    retainedFileCountLimit: 31,  // Approximately log for a month
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}"
                )
                .CreateLogger();
        }

        /// <summary>
        /// The one- and two-value generic overloads pass values without allocating a params array;
        /// three or more values fall through to the params object[] overload.
        /// </summary>
        public static void Debug(string messageTemplate) => Log.Logger.Debug(messageTemplate);
        public static void Debug<T>(string messageTemplate, T propertyValue) => Log.Logger.Debug(messageTemplate, propertyValue);
        public static void Debug<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1) => Log.Logger.Debug(messageTemplate, propertyValue0, propertyValue1);
        public static void Debug(string messageTemplate, params object[] propertyValues) => Log.Logger.Debug(messageTemplate, propertyValues);
        /// <summary>
        /// Overloads taking an exception attach it to the event, and the {Exception} part of the
        /// output template prints it after the message.
        /// </summary>
        public static void Debug(Exception exception, string messageTemplate) => Log.Logger.Debug(exception, messageTemplate);
        public static void Debug<T>(Exception exception, string messageTemplate, T propertyValue) => Log.Logger.Debug(exception, messageTemplate, propertyValue);
        public static void Debug<T0, T1>(Exception exception, string messageTemplate, T0 propertyValue0, T1 propertyValue1) => Log.Logger.Debug(exception, messageTemplate, propertyValue0, propertyValue1);
        public static void Debug(Exception exception, string messageTemplate, params object[] propertyValues) => Log.Logger.Debug(exception, messageTemplate, propertyValues);

        /// <summary>
        /// Same overload set as Debug, at Information level.
        /// </summary>
        public static void Information(string messageTemplate) => Log.Logger.Information(messageTemplate);
        public static void Information<T>(string messageTemplate, T propertyValue) => Log.Logger.Information(messageTemplate, propertyValue);
        public static void Information<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1) => Log.Logger.Information(messageTemplate, propertyValue0, propertyValue1);
        public static void Information(string messageTemplate, params object[] propertyValues) => Log.Logger.Information(messageTemplate, propertyValues);
        public static void Information(Exception exception, string messageTemplate) => Log.Logger.Information(exception, messageTemplate);
        public static void Information<T>(Exception exception, string messageTemplate, T propertyValue) => Log.Logger.Information(exception, messageTemplate, propertyValue);
        public static void Information<T0, T1>(Exception exception, string messageTemplate, T0 propertyValue0, T1 propertyValue1) => Log.Logger.Information(exception, messageTemplate, propertyValue0, propertyValue1);
        public static void Information(Exception exception, string messageTemplate, params object[] propertyValues) => Log.Logger.Information(exception, messageTemplate, propertyValues);

        /// <summary>
        /// Same overload set as Debug, at Error level.
        /// </summary>
        public static void Error(string messageTemplate) => Log.Logger.Error(messageTemplate);
        public static void Error<T>(string messageTemplate, T propertyValue) => Log.Logger.Error(messageTemplate, propertyValue);
        public static void Error<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1) => Log.Logger.Error(messageTemplate, propertyValue0, propertyValue1);
        public static void Error(string messageTemplate, params object[] propertyValues) => Log.Logger.Error(messageTemplate, propertyValues);
        public static void Error(Exception exception, string messageTemplate) => Log.Logger.Error(exception, messageTemplate);
        public static void Error<T>(Exception exception, string messageTemplate, T propertyValue) => Log.Logger.Error(exception, messageTemplate, propertyValue);
        public static void Error<T0, T1>(Exception exception, string messageTemplate, T0 propertyValue0, T1 propertyValue1) => Log.Logger.Error(exception, messageTemplate, propertyValue0, propertyValue1);
        public static void Error(Exception exception, string messageTemplate, params object[] propertyValues) => Log.Logger.Error(exception, messageTemplate, propertyValues);

        /// <summary>
        /// Same overload set as Debug, at Warning level.
        /// </summary>
        public static void Warning(string messageTemplate) => Log.Logger.Warning(messageTemplate);
        public static void Warning<T>(string messageTemplate, T propertyValue) => Log.Logger.Warning(messageTemplate, propertyValue);
        public static void Warning<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1) => Log.Logger.Warning(messageTemplate, propertyValue0, propertyValue1);
        public static void Warning(string messageTemplate, params object[] propertyValues) => Log.Logger.Warning(messageTemplate, propertyValues);
        public static void Warning(Exception exception, string messageTemplate) => Log.Logger.Warning(exception, messageTemplate);
        public static void Warning<T>(Exception exception, string messageTemplate, T propertyValue) => Log.Logger.Warning(exception, messageTemplate, propertyValue);
        public static void Warning<T0, T1>(Exception exception, string messageTemplate, T0 propertyValue0, T1 propertyValue1) => Log.Logger.Warning(exception, messageTemplate, propertyValue0, propertyValue1);
        public static void Warning(Exception exception, string messageTemplate, params object[] propertyValues) => Log.Logger.Warning(exception, messageTemplate, propertyValues);

        /// <summary>
        /// Same overload set as Debug, at Fatal level, the highest level handled here, so these
        /// events pass any minimum level given to InitLogger.
        /// </summary>
        public static void Fatal(string messageTemplate) => Log.Logger.Fatal(messageTemplate);
        public static void Fatal<T>(string messageTemplate, T propertyValue) => Log.Logger.Fatal(messageTemplate, propertyValue);
        public static void Fatal<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1) => Log.Logger.Fatal(messageTemplate, propertyValue0, propertyValue1);
        public static void Fatal(string messageTemplate, params object[] propertyValues) => Log.Logger.Fatal(messageTemplate, propertyValues);
        public static void Fatal(Exception exception, string messageTemplate) => Log.Logger.Fatal(exception, messageTemplate);
        public static void Fatal<T>(Exception exception, string messageTemplate, T propertyValue) => Log.Logger.Fatal(exception, messageTemplate, propertyValue);
        public static void Fatal<T0, T1>(Exception exception, string messageTemplate, T0 propertyValue0, T1 propertyValue1) => Log.Logger.Fatal(exception, messageTemplate, propertyValue0, propertyValue1);
        public static void Fatal(Exception exception, string messageTemplate, params object[] propertyValues) => Log.Logger.Fatal(exception, messageTemplate, propertyValues);
    }
}
