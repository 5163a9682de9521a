/*
 * Opens the sample dfs0 file and checks several things: its items are numbered from 1 in file
 * order, its four time steps are read as stored, and series ids join item number, quantity id, EUM
 * item and unit with semicolons. Only item sets given the Dfs0| prefix match those ids.
 */
using System.Linq;
using LANNOLOR.Generic.MikeZero;
using Xunit;

namespace LANNOLOR.ResultPresenter.ResultDataService.Tests
{
    public class Dfs0Tests
    {
        [Fact]
        public void OpensItemsTimesAndSeries()
        {
            var dataset = new ResultDatasetDfs0(Samples.Dfs0);

            var items = dataset.GetTsItemSet();
            Assert.Equal(new[] { 1, 2, 3 }, items.Select(i => i.ItemNumber));
            Assert.Equal(new[] { "Rain", "Level", "Inflow" }, items.Select(i => i.Q.Id));
            Assert.Equal(new[] { eumItem.eumIRainfall, eumItem.eumIWaterLevel, eumItem.eumIDischarge }, items.Select(i => i.Q.EumQuantity.Item));
            var times = dataset.GetDateTimes();
            Assert.Equal(4, times.Count);
            // The last step is half an hour after the start, so the steps aren't assumed to be
            // hourly.
            Assert.Equal(Samples.Hour(0).AddMinutes(30), times[3]);

            var id = dataset.TsDataService.GetIds().ElementAt(1);
            Assert.Equal("2;Level;eumIWaterLevel;eumUmeter", id);
            Assert.Equal(new[] { 10.0, 10.1, 10.3, 10.2 }, dataset.TsDataService.Get(id).Data.Values);
            Assert.True(items[1].Match("Dfs0|" + id));
            Assert.False(items[0].Match("Dfs0|" + id));
        }
    }
}
