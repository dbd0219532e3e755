using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Fenratro.Flow
{
    /// <summary>
    /// A movie (Config/MovieEvent/{id}.json): its actions in order from StartIndex, places taken
    /// relative to Target (the player or the event box Id, or the world), and Prallels, which
    /// start another run of actions side by side when an entry is reached (entry index to the
    /// index the side run starts at). Besides the list form it holds "Id", "Target" and
    /// "Prallels": {"3": 7}.
    /// </summary>
    public class MovieEventGraph : NodeListGraph
    {
        public string Id { get; }

        public ReferencePoint Target { get; }

        public Dictionary<int, int> Prallels { get; }

        public MovieEventGraph(string json) : this(JObject.Parse(json))
        {
        }

        private MovieEventGraph(JObject json) : base(json)
        {
            Id = (string)json["Id"] ?? string.Empty;
            Target = json["Target"]?.ToObject<ReferencePoint>() ?? ReferencePoint.None;
            Prallels = json["Prallels"]?.ToObject<Dictionary<int, int>>() ?? new Dictionary<int, int>();
        }

        public override IEnumerator<OutputNode> GetEnumerator()
        {
            return new MovieEnumerator(this, StartIndex);
        }
    }
}
