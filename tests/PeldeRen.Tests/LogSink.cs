/*
 * Collects each Serilog event, rendered to text, in a shared queue that the tests read. Touching
 * the class first runs the static constructor, which makes this sink the global logger at Verbose
 * level, and Start then empties the queue of earlier messages.
 */
using System.Collections.Concurrent;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace PeldeRen.Tests
{
    /// <summary>
    /// Keeps the program's log messages, rendered, for the tests to read.
    /// </summary>
    public class LogSink : ILogEventSink
    {
        public static readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();

        static LogSink()
        {
            Log.Logger = new LoggerConfiguration().MinimumLevel.Verbose().WriteTo.Sink(new LogSink()).CreateLogger();
        }

        public static void Start()
        {
            while (Messages.TryDequeue(out _))
            {
            }
        }

        public void Emit(LogEvent logEvent)
        {
            Messages.Enqueue(logEvent.RenderMessage());
        }
    }
}
