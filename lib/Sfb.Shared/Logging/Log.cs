using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Sfb.Shared.Logging
{
    /// <summary>
    /// The logger of one type. The targets and the enabled switch are global: they act on every logger.
    /// </summary>
    public class Log
    {
        private static readonly Dictionary<Type, Log> Loggers = new Dictionary<Type, Log>();

        private static readonly List<ILogTarget> Targets = new List<ILogTarget>();

        private static volatile bool enabled = true;

        private readonly string name;

        private Log(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Gets or sets a value indicating whether logging is on, for all loggers.
        /// </summary>
        public bool Enabled
        {
            get => enabled;
            set => enabled = value;
        }

        /// <summary>
        /// Gets the logger of a type.
        /// </summary>
        /// <param name="type">The logging type.</param>
        /// <returns>The logger.</returns>
        public static Log GetLog(Type type)
        {
            lock (Loggers)
            {
                if (!Loggers.TryGetValue(type, out var log))
                {
                    log = new Log(type.FullName);
                    Loggers.Add(type, log);
                }

                return log;
            }
        }

        /// <summary>
        /// Gets the logger of a type.
        /// </summary>
        /// <typeparam name="T">The logging type.</typeparam>
        /// <returns>The logger.</returns>
        public static Log GetLog<T>() => GetLog(typeof(T));

        /// <summary>
        /// Adds a target that receives the entries of every logger at or above its level.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <returns>The target.</returns>
        public ILogTarget AddTarget(ILogTarget target)
        {
            lock (Targets)
            {
                Targets.Add(target);
            }

            return target;
        }

        /// <summary>
        /// Logs a trace message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Trace(string message) => this.Write(LogLevel.Trace, message, null);

        /// <summary>
        /// Logs a debug message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Debug(string message) => this.Write(LogLevel.Debug, message, null);

        /// <summary>
        /// Logs an information.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Info(string message) => this.Write(LogLevel.Info, message, null);

        /// <summary>
        /// Logs a warning.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Warn(string message) => this.Write(LogLevel.Warn, message, null);

        /// <summary>
        /// Logs an error.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public void Error(string message, Exception exception) => this.Error(message, null, exception);

        /// <summary>
        /// Logs an error.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="method">The method the error occurred in.</param>
        /// <param name="exception">The exception.</param>
        public void Error(string message, MethodBase method = null, Exception exception = null)
        {
            this.Write(LogLevel.Error, method == null ? message : $"{method.DeclaringType?.Name}.{method.Name}: {message}", exception);
        }

        /// <summary>
        /// Logs the begin of the calling method.
        /// </summary>
        /// <param name="method">The calling method, filled in by the compiler.</param>
        public void TraceBeginMethod([CallerMemberName] string method = "") => this.Trace($"Begin {method}");

        /// <summary>
        /// Logs the end of the calling method.
        /// </summary>
        /// <param name="method">The calling method, filled in by the compiler.</param>
        public void TraceEndMethod([CallerMemberName] string method = "") => this.Trace($"End {method}");

        private void Write(LogLevel level, string message, Exception exception)
        {
            if (!enabled)
            {
                return;
            }

            var entry = new LogEntry { Time = DateTime.Now, Level = level, Logger = this.name, Message = message, Exception = exception };
            ILogTarget[] targets;
            lock (Targets)
            {
                targets = Targets.ToArray();
            }

            foreach (var target in targets)
            {
                if (level >= target.Level)
                {
                    target.Write(entry);
                }
            }
        }
    }
}
