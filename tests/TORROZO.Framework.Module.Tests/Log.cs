// Test helper: a log4net memory appender on the library's loggers.
using System.Linq;
using System.Runtime.CompilerServices;
using log4net;
using log4net.Appender;
using log4net.Config;

namespace TORROZO.Framework.Module.Tests
{
    static class Log
    {
        static readonly MemoryAppender memory = new MemoryAppender();

        [ModuleInitializer]
        internal static void Configure() =>
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(SerialModule).Assembly), memory);

        /// <summary>
        /// 로거 이름으로 기록된 메시지를 반환합니다.
        /// </summary>
        public static string[] Messages(string logger) =>
            memory.GetEvents().Where(e => e.LoggerName == logger).Select(e => e.RenderedMessage).ToArray();
    }
}
