// Stand-in for the .res1d repositories of LANNOLOR.Services.Provider.MIKE, over the JSON stand-in of
// the file (ResultData). A source string is the file's path, then ";-derived[:{quantity id},…]" and
// ";-filter:{token}*…" with the tokens P({begin},{end}), I({n}) and Q({eumItem},{quantity id}).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LANNOLOR.Generic.MikeZero;
using LANNOLOR.Mike1D.Generic;
using LANNOLOR.Mike1D.ResultDataAccess;
using LANNOLOR.Services.GIS;
using LANNOLOR.Services.TimeSeries;
using LANNOLOR.Services.TimeSteps;

namespace LANNOLOR.Services.Provider.MIKE
{
    /// <summary>
    /// Loads the source on first use and shares it through the cache under the source string.
    /// </summary>
    public abstract class Res1DRepository
    {
        private readonly string _source;
        private readonly IDictionary<string, ResultData> _cache;

        protected Res1DRepository(string source, IDictionary<string, ResultData> cache)
        {
            _source = source;
            _cache = cache ?? new Dictionary<string, ResultData>();
        }

        protected string FilePath
        {
            get { return _source.Split(';')[0]; }
        }

        protected ResultData Data
        {
            get
            {
                ResultData data;
                if (!_cache.TryGetValue(_source, out data))
                {
                    _cache[_source] = data = Load();
                }
                return data;
            }
        }

        protected static string StepIdOf(string seriesId)
        {
            return string.Join(";", seriesId.Split(';').Take(4));
        }

        protected IEnumerable<KeyValuePair<string, List<double>>> SeriesOf(string stepId)
        {
            return Data.Values.Where(v => StepIdOf(v.Key) == stepId);
        }

        /// <summary>
        /// Measured quantities are kept unless Q tokens name others; derived ones stay in the header
        /// with "-derived", and their series are served only when listed after "-derived:".
        /// </summary>
        private ResultData Load()
        {
            var data = ResultData.Load(FilePath);
            var parts = _source.Split(';');
            var derived = parts.FirstOrDefault(p => p.StartsWith("-derived"));
            var listed = derived != null && derived.Length > 9 ? derived.Substring(9).Split(',') : new string[0];
            var filter = parts.FirstOrDefault(p => p.StartsWith("-filter:"));
            var tokens = filter == null ? new string[0] : filter.Substring(8).Split('*');
            var subset = tokens.Where(t => t.StartsWith("Q(")).Select(Arguments).ToList();

            data.Quantities = data.Quantities.Where(q => q.DerivedFrom == null
                ? subset.Count == 0 || subset.Any(a => a[0] == q.Item.ToString() && a[1] == q.Id)
                : derived != null).ToList();
            var served = data.Quantities.Where(q => q.DerivedFrom == null || listed.Contains(q.Id))
                .Select(q => new Res1DTimeStepId(q.Type, q.Id, q.Item, q.Unit).ToString()).ToList();
            data.Values = data.Values.Where(v => served.Contains(StepIdOf(v.Key))).ToDictionary(v => v.Key, v => v.Value);

            IList<int> steps = Enumerable.Range(0, data.TimesList.Count).ToList();
            foreach (var token in tokens.Where(t => t.StartsWith("P(") || t.StartsWith("I(")))
            {
                var arguments = Arguments(token);
                if (token[0] == 'P')
                {
                    var begin = DateTime.Parse(arguments[0], CultureInfo.InvariantCulture);
                    var end = DateTime.Parse(arguments[1], CultureInfo.InvariantCulture);
                    steps = steps.Where(k => data.TimesList[k] >= begin && data.TimesList[k] <= end).ToList();
                }
                else
                {
                    var every = int.Parse(arguments[0]);
                    steps = steps.Where((k, i) => i % every == 0).ToList();
                }
            }
            data.KeepSteps(steps);
            return data;
        }

        private static string[] Arguments(string token)
        {
            return token.Substring(2, token.Length - 3).Split(',');
        }
    }

    public class Res1DTimeSeriesRepository : Res1DRepository, IUpdatableTimeSeriesRepository<string, double>
    {
        public Res1DTimeSeriesRepository(string source, IDictionary<string, ResultData> cache = null) : base(source, cache)
        {
        }

        /// <summary>
        /// Series id to the minimum, maximum and sum of its values.
        /// </summary>
        public IDictionary<string, (double Min, double Max, double Sum)> ResultDataStatistics
        {
            get { return Data.Values.ToDictionary(v => v.Key, v => (v.Value.Min(), v.Value.Max(), v.Value.Sum())); }
        }

        public IEnumerable<string> GetIds()
        {
            return Data.Values.Keys.ToList();
        }

        public IEnumerable<TimeSeries<string, double>> GetAll()
        {
            return GetIds().Select(Get).ToList();
        }

        public TimeSeries<string, double> Get(string id)
        {
            List<double> values;
            if (!Data.Values.TryGetValue(id, out values))
            {
                return null;
            }
            var timeSeries = new TimeSeries<string, double>(id);
            timeSeries.Data.DateTimes = new List<DateTime>(Data.TimesList);
            timeSeries.Data.Values = new List<double>(values);
            timeSeries.Metadata["ItemType"] = Res1DTimeSeriesId.Parse(id).Quantity.EumQuantity.Item.ToString();
            return timeSeries;
        }

        public void Remove(string id)
        {
            Data.Values.Remove(id);
            Data.Save(FilePath);
        }

        public void Update(TimeSeries<string, double> timeSeries)
        {
            Update(new[] { timeSeries });
        }

        /// <summary>
        /// Each value is written at the step of the file with the same time; steps the file lacks are
        /// passed over.
        /// </summary>
        public void Update(IEnumerable<TimeSeries<string, double>> timeSeriesList)
        {
            foreach (var timeSeries in timeSeriesList)
            {
                var values = Data.Values[timeSeries.Id];
                for (var i = 0; i < timeSeries.Data.DateTimes.Count; i++)
                {
                    var step = Data.TimesList.IndexOf(timeSeries.Data.DateTimes[i]);
                    if (step >= 0)
                    {
                        values[step] = timeSeries.Data.Values[i];
                    }
                }
            }
            Data.Save(FilePath);
        }

        /// <summary>
        /// Keeps only the time steps whose times are listed, and writes the result to the file.
        /// </summary>
        public void AlterTimesteps(IList<DateTime> times, string file)
        {
            Data.KeepSteps(Enumerable.Range(0, Data.TimesList.Count).Where(k => times.Contains(Data.TimesList[k])).ToList());
            Data.Save(file);
        }
    }

    public class Res1DTimeStepServer : Res1DRepository, ITimeStepServer<string, TimeStep<string, Res1DTimeStepData>>
    {
        public Res1DTimeStepServer(string source, IDictionary<string, ResultData> cache = null) : base(source, cache)
        {
        }

        /// <summary>
        /// Time step id to the minimum and maximum over all its series.
        /// </summary>
        public IDictionary<string, (double Min, double Max)> ResultDataStatistics
        {
            get
            {
                return Data.Values.GroupBy(v => StepIdOf(v.Key)).ToDictionary(g => g.Key,
                    g => (g.SelectMany(v => v.Value).Min(), g.SelectMany(v => v.Value).Max()));
            }
        }

        /// <summary>
        /// The value of every series of the step id's type and quantity at that time; none when the
        /// time isn't a step of the file.
        /// </summary>
        public TimeStep<string, Res1DTimeStepData> Get(string id, DateTime time)
        {
            var stepData = new Res1DTimeStepData();
            var step = Data.TimesList.IndexOf(time);
            foreach (var series in SeriesOf(id).Where(s => step >= 0))
            {
                var seriesId = Res1DTimeSeriesId.Parse(series.Key);
                stepData.LocationData.Add(new Res1DTimeStepData.Location(seriesId.ObjId, seriesId.Type, seriesId.Chainage), series.Value[step]);
            }
            return new TimeStep<string, Res1DTimeStepData>(stepData);
        }
    }

    public class Res1DGisRepository : Res1DRepository, IGisRepository<string>
    {
        public Res1DGisRepository(string source, IDictionary<string, ResultData> cache = null) : base(source, cache)
        {
        }

        public FeatureCollection<string> Get(string id)
        {
            return id == "HeaderInfo" ? GetHeaderInfo() : GetAll().FirstOrDefault(c => c.Id == id);
        }

        /// <summary>
        /// The Node, RunoffCathment, Reach and Grid collections; a reach has one grid point a chainage.
        /// </summary>
        public IEnumerable<FeatureCollection<string>> GetAll()
        {
            var collections = new[] { "Node", "RunoffCathment", "Reach", "Grid" }
                .ToDictionary(c => c, c => new FeatureCollection<string>(c, c));
            foreach (var element in Data.Elements)
            {
                var classType = element.Type == Res1DNetElementType.Node ? "Node"
                    : element.Type == Res1DNetElementType.RunOffCatchment ? "RunoffCathment" : "Reach";
                var feature = new Feature { AttributeValues = { ["ID"] = element.Id, ["Name"] = element.Name } };
                collections[classType].Features.Add(feature);
                if (classType != "Reach")
                {
                    continue;
                }
                feature.AttributeValues["ReachType"] = element.Type.ToString();
                for (var i = 0; i < element.Chainages.Count; i++)
                {
                    collections["Grid"].Features.Add(new Feature { AttributeValues = { ["ID"] = element.Id,
                        ["ReachType"] = element.Type.ToString(), ["GridIndex"] = i, ["Chainage"] = element.Chainages[i] } });
                }
            }
            return collections.Values;
        }

        /// <summary>
        /// The file's header in Metadata, and one feature an element type with its quantities and,
        /// for each, the quantities it is derived from.
        /// </summary>
        private FeatureCollection<string> GetHeaderInfo()
        {
            var header = new FeatureCollection<string>("HeaderInfo", "HeaderInfo");
            header.Metadata["DeleteValue"] = (float)Data.DeleteValue;
            header.Metadata["NumOfTimeSteps"] = Data.TimesList.Count;
            header.Metadata["StartTime"] = Data.TimesList.First();
            header.Metadata["EndTime"] = Data.TimesList.Last();
            Func<ResultQuantity, IQuantity> toQuantity = q => new Quantity(q.Id, new eumQuantity(q.Item, q.Unit));
            foreach (var quantities in Data.Quantities.GroupBy(q => q.Type))
            {
                header.Features.Add(new Feature { AttributeValues = {
                    ["ElementType"] = quantities.Key,
                    ["Quantities"] = quantities.Select(toQuantity).ToArray(),
                    ["IsDerived"] = quantities.Select(q => (IList<IQuantity>)quantities
                        .Where(s => q.DerivedFrom != null && q.DerivedFrom.Contains(s.Id)).Select(toQuantity).ToList()).ToArray() } });
            }
            return header;
        }
    }
}
