// Test helper: a log4net memory appender on the library's loggers, and a hook on a logger's next message.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace TORROZO.Framework.Module.Tests
{
    static class Log
    {
        /// <summary>
        /// One appender serves the whole run, so events from earlier tests stay in Messages.
        /// </summary>
        static readonly MemoryAppender memory = new MemoryAppender();

        /// <summary>
        /// This runs before any test, so the library's loggers write to the memory appender from
        /// the start.
        /// </summary>
        [ModuleInitializer]
        internal static void Configure() =>
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(SerialModule).Assembly), memory);

        /// <summary>
        /// 로거 이름으로 기록된 메시지를 반환합니다.
        /// </summary>
        public static string[] Messages(string logger) =>
            memory.GetEvents().Where(e => e.LoggerName == logger).Select(e => e.RenderedMessage).ToArray();

        /// <summary>
        /// 로거에 다음 메시지가 기록될 때 한 번, 기록하는 스레드에서 동작을 실행합니다.
        /// </summary>
        public static void OnNext(string logger, Action action) =>
            ((Logger)LogManager.GetLogger(typeof(SerialModule).Assembly, logger).Logger).AddAppender(new Once { Action = action });

        sealed class Once : AppenderSkeleton
        {
            public Action Action;

            protected override void Append(LoggingEvent loggingEvent)
            {
                Action?.Invoke();
                // The action is cleared so it runs only for the first message.
                Action = null;
            }
        }
    }
}
