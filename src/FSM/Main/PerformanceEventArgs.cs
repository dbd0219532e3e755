/*
 * Event data that names a movie by id, with a JSON payload and a graph.
 */
using Fenratro.Flow;
using System;

namespace Fenratro.FSM.Main
{
    public class PerformanceEventArgs : EventArgs
    {
        public string MovieId { get; set; }
        public string Json { get; set; }
        [Obsolete]
        public MovieEventGraph Graph { get; set; }
    }
}
