/*
 * Parses the data's lines concurrently, each result stored at its line's index, then adds them one
 * by one in file order; a failed row rethrows its own exception rather than an AggregateException.
 */
using System;
using System.Runtime.ExceptionServices;

namespace Fenratro.Data
{
    /// <summary>
    /// A CsvDataSource whose rows are parsed in parallel, then added in file order.
    /// </summary>
    public class ParallelizedCsvDataSource<T> : CsvDataSource<T> where T : Item
    {
        public ParallelizedCsvDataSource(byte[] data) : base(null)
        {
            var lines = SplitLines(data);
            var items = new T[lines.Count];
            try
            {
                System.Threading.Tasks.Parallel.For(0, lines.Count, i => items[i] = ParseLine(lines[i].Key, lines[i].Value));
            }
            catch (AggregateException e)
            {
                // Keeps the inner exception's original stack trace.
                ExceptionDispatchInfo.Capture(e.InnerExceptions[0]).Throw();
            }
            foreach (var item in items)
                Add(item);
        }
    }
}
