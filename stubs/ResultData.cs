// Stand-in for LANNOLOR.Mike1D.ResultDataAccess: a .res1d file is kept as JSON (System.Text.Json) with
// its delete value, time steps, quantities per element type, elements, and the values of each series.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using LANNOLOR.Generic.MikeZero;
using LANNOLOR.Services.Provider.MIKE;

namespace LANNOLOR.Mike1D.ResultDataAccess
{
    public class ResultData
    {
        internal static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            WriteIndented = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters = { new JsonStringEnumConverter() }
        };

        public double DeleteValue { get; set; }

        public List<DateTime> TimesList { get; set; }

        public List<ResultQuantity> Quantities { get; set; }

        public List<ResultElement> Elements { get; set; }

        /// <summary>
        /// Series id to one value a time step.
        /// </summary>
        public Dictionary<string, List<double>> Values { get; set; }

        public static ResultData Load(string path)
        {
            return JsonSerializer.Deserialize<ResultData>(File.ReadAllText(path), JsonOptions);
        }

        public void Save(string path)
        {
            File.WriteAllText(path, JsonSerializer.Serialize(this, JsonOptions));
        }

        /// <summary>
        /// Keeps the time steps at these indexes, in this order, in the time list and every series.
        /// </summary>
        public void KeepSteps(IList<int> steps)
        {
            TimesList = steps.Select(k => TimesList[k]).ToList();
            foreach (var id in Values.Keys.ToList())
            {
                Values[id] = steps.Select(k => Values[id][k]).ToList();
            }
        }
    }

    public class ResultQuantity
    {
        public Res1DNetElementType Type { get; set; }

        public string Id { get; set; }

        public eumItem Item { get; set; }

        public eumUnit Unit { get; set; }

        /// <summary>
        /// The ids of the quantities of the same element type that a derived quantity is computed
        /// from; null for a measured one.
        /// </summary>
        public List<string> DerivedFrom { get; set; }
    }

    public class ResultElement
    {
        public Res1DNetElementType Type { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The grid points of a reach-like element; null for nodes and catchments.
        /// </summary>
        public List<double> Chainages { get; set; }
    }
}
