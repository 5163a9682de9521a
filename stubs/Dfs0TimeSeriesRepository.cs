// Stand-in for the .dfs0 repository of LANNOLOR.Services.Provider.MIKE: the file is kept as JSON
// (System.Text.Json) with its time steps and its items, each with a name, EUM item, unit and values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using LANNOLOR.Generic.MikeZero;
using LANNOLOR.Mike1D.ResultDataAccess;
using LANNOLOR.Services.TimeSeries;

namespace LANNOLOR.Services.Provider.MIKE
{
    public class Dfs0TimeSeriesRepository : ITimeSeriesRepository<string, double>
    {
        private readonly string _filePath;
        private Dfs0File _file;

        public Dfs0TimeSeriesRepository(string filePath)
        {
            _filePath = filePath;
        }

        /// <summary>
        /// Ids are long ids (see Dfs0TimeSeriesRepositoryId) when set, else the item names.
        /// </summary>
        public bool DefaultLongId { get; set; }

        private Dfs0File File
        {
            get { return _file ?? (_file = JsonSerializer.Deserialize<Dfs0File>(System.IO.File.ReadAllText(_filePath), ResultData.JsonOptions)); }
        }

        public IEnumerable<string> GetIds()
        {
            return File.Items.Select((item, i) => DefaultLongId
                ? string.Join(";", i + 1, item.Name, item.Item, item.Unit)
                : item.Name).ToList();
        }

        /// <summary>
        /// The item's time axis, or nothing for an id that isn't there.
        /// </summary>
        public IEnumerable<IList<DateTime>> GetDateTimes(string id)
        {
            return GetIds().Where(i => i == id).Select(i => (IList<DateTime>)new List<DateTime>(File.TimesList));
        }

        public IEnumerable<TimeSeries<string, double>> GetAll()
        {
            return GetIds().Select(Get).ToList();
        }

        public TimeSeries<string, double> Get(string id)
        {
            var index = GetIds().ToList().IndexOf(id);
            if (index < 0)
            {
                return null;
            }
            var timeSeries = new TimeSeries<string, double>(id);
            timeSeries.Data.DateTimes = new List<DateTime>(File.TimesList);
            timeSeries.Data.Values = new List<double>(File.Items[index].Values);
            timeSeries.Metadata["ItemType"] = File.Items[index].Item.ToString();
            return timeSeries;
        }

        private class Dfs0File
        {
            public List<DateTime> TimesList { get; set; }

            public List<Dfs0Item> Items { get; set; }
        }

        private class Dfs0Item
        {
            public string Name { get; set; }

            public eumItem Item { get; set; }

            public eumUnit Unit { get; set; }

            public List<double> Values { get; set; }
        }
    }
}
