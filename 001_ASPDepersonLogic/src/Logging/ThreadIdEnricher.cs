using Serilog.Core;
using Serilog.Events;
using System.Threading;

namespace ASP.Deperson.Logic.Logging
{
    /// <summary>
    /// Szálazonosító saját log mezőhöz.
    /// </summary>
    public class ThreadIdEnricher : ILogEventEnricher
    {

        /// <summary>
        /// Szálazonosító mező deklarálása.
        /// </summary>
        /// <param name="logEvent">log elemei</param>
        /// <param name="propertyFactory">saját mezők.</param>
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // AddPropertyIfAbsent leaves an existing ThreadId property untouched, so an id set
            // earlier by another enricher or by the caller wins over this one.
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("ThreadId", Thread.CurrentThread.ManagedThreadId));
        }
    }
}
