using System.Data.Common;
using System.Linq;
using System.Runtime.CompilerServices;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velmeren.Tests
{
    /// <summary>
    /// Does the host's part once for the test assembly: registers Npgsql and sends log4net to a
    /// memory appender that the tests read.
    /// </summary>
    internal static class TestSetup
    {
        private static readonly MemoryAppender appender = new MemoryAppender();

        [ModuleInitializer]
        internal static void Initialize()
        {
            DbProviderFactories.RegisterFactory("Npgsql", NpgsqlFactory.Instance);
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(TestSetup).Assembly), appender);
        }

        /// <summary>
        /// Forgets the entries logged so far and keeps only those at the level or above.
        /// </summary>
        internal static void CaptureLog(Level level)
        {
            appender.Clear();
            ((Hierarchy)LogManager.GetRepository(typeof(TestSetup).Assembly)).Root.Level = level;
        }

        internal static LoggingEvent[] Logged(Level level)
        {
            return appender.GetEvents().Where(e => e.Level == level).ToArray();
        }

        internal static string LoggedText(Level level)
        {
            return string.Join("\n", Logged(level).Select(e => e.RenderedMessage));
        }
    }
}
