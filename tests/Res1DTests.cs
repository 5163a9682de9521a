/*
 * Checks reading the sample res1d file: its item sets, including a derived flow velocity that
 * depends on link discharge, its time steps, features and attributes, the step and quantity
 * filter, weighted step values and statistics. Each test gets a new dataset instance, so a filter
 * set in one test leaves the others alone. Expected numbers come from the sample, such as node
 * N1's water level of 1.0, 1.5, 2.0, 2.5 and 3.0 over hours 0 to 4.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using Xunit;
using DataItem = LANNOLOR.ResultPresenter.ResultDataService.Interface.StatisticData.DataItem;

namespace LANNOLOR.ResultPresenter.ResultDataService.Tests
{
    public class Res1DTests
    {
        private readonly ResultDatasetRes1D _dataset = new ResultDatasetRes1D(Samples.Res1D);

        [Fact]
        public void OpensItemSetsDeleteValueAndTimes()
        {
            var items = _dataset.GetTsItemSet();

            Assert.Equal(5, items.Count);
            var velocity = items.Single(i => i.Q.Id == "FlowVelocity");
            Assert.Equal(TsItemSet.Group.Derived, velocity.ItemGroup);
            Assert.Same(items.Single(i => i.Q.Equals(Samples.Discharge) && i.NetType == NetElementType.Link), Assert.Single(velocity.Dependency));
            Assert.Equal(1e-35f, _dataset.GetDeleteValue());
            Assert.Equal(Samples.Hour(4), _dataset.GetDateTimes()[4]);
            // Derived series are left out of the ids until a filter asks for them.
            Assert.DoesNotContain(_dataset.TsDataService.GetIds(), id => id.StartsWith("FlowVelocity"));
            var fromHeader = _dataset.GetDateTimesFromHeader();
            // Times from the header give only the first and last step; the steps between come back
            // as default(DateTime).
            Assert.Equal(new[] { Samples.Hour(0), default(DateTime), default(DateTime), default(DateTime), Samples.Hour(4) }, fromHeader);
        }

        [Fact]
        public void SetTsFilterLoadsAPeriodAndEveryNthStep()
        {
            // With no period, no step interval and no quantities, SetTsFilter reports false.
            Assert.False(_dataset.SetTsFilter(default(DateTime), default(DateTime), 0, null));

            // Taking every 2nd step from hour 1 to hour 4 keeps hours 1 and 3. The reach series at
            // L1-1, chainage 50, then gives 0.4 and 0.8 out of its 0.2 to 1.0.
            Assert.True(_dataset.SetTsFilter(Samples.Hour(1), Samples.Hour(4), 2, null));
            Assert.Equal(new[] { Samples.Hour(1), Samples.Hour(3) }, _dataset.GetDateTimes());
            Assert.Equal(new[] { 0.4, 0.8 }, _dataset.TsDataService.Get(Samples.ReachSeries).Data.Values);
        }

        [Fact]
        public void SetTsFilterLoadsTheQuantitiesAsked()
        {
            var items = _dataset.GetTsItemSet();

            // Asking for water level alone loads the three node level series.
            Assert.True(_dataset.SetTsFilter(default(DateTime), default(DateTime), 0, items.Where(i => i.Q.Id == "WaterLevel").ToList()));
            Assert.Equal(3, _dataset.TsDataService.GetIds().Count());
            Assert.All(_dataset.TsDataService.GetIds(), id => Assert.StartsWith("WaterLevel;", id));

            // An all-default period keeps all five steps while only the quantity list changes.
            Assert.True(_dataset.SetTsFilter(default(DateTime), default(DateTime), 0, items.Where(i => i.Q.Id == "FlowVelocity").ToList()));
            Assert.Equal(15, _dataset.TsDataService.GetIds().Count());
            Assert.Equal(5, _dataset.GetDateTimes().Count);
        }

        [Fact]
        public void GivesFeaturesAndAttributes()
        {
            var features = _dataset.GetNetFeatures();

            Assert.Equal(new[] { NetElementType.Node, NetElementType.Catchment, NetElementType.Link, NetElementType.Weir }, features.Keys);
            Assert.Equal(new object[] { "N1", "N2", "N3" }, features[NetElementType.Node][0].Features.Select(f => f.AttributeValues["ID"]));
            // Features are grouped by element type, each type holding a list of feature sets. Link
            // set 1 holds five features against two in set 0, while node set 1 is empty in the
            // sample.
            Assert.Equal(2, features[NetElementType.Link][0].Features.Count);
            Assert.Equal(5, features[NetElementType.Link][1].Features.Count);
            Assert.Empty(features[NetElementType.Node][1].Features);

            Assert.Equal("L2", _dataset.GetAttribute("Link;L2-1", "Name"));
            // A third id part addresses a grid point of reach L2-1. Point 1 has chainage 40, while
            // point 2 gives null, as does an attribute name that a node lacks.
            Assert.Equal(40.0, _dataset.GetAttribute("Link;L2-1;1", "Chainage"));
            Assert.Equal("C1", _dataset.GetAttribute("Catchment;C1", "Name"));
            Assert.Null(_dataset.GetAttribute("Node;N1", "Diameter"));
            Assert.Null(_dataset.GetAttribute("Link;L2-1;2", "Chainage"));
        }

        [Fact]
        public void GetStepDataWeighsStepsAndAveragesChainages()
        {
            var twoSteps = new Dictionary<DateTime, double> { { Samples.Hour(0), 1 }, { Samples.Hour(2), 3 } };

            // Steps are weighted by the dictionary's values. N1 is 1.0 at hour 0 and 2.0 at hour
            // 2, so the result is (1 × 1.0 + 3 × 2.0) / (1 + 3) = 1.75.
            Assert.Equal((1.0 + 3 * 2.0) / 4, _dataset.GetStepData(twoSteps, NetElementType.Node, Samples.Level, "N1").Value, 9);
            // Of chainages 0, 100 and 75, only 0 and 100 give values on L1-1 (0.1 and 0.3 at hour
            // 0). Chainage 75 adds nothing, so the mean is 0.2.
            Assert.Equal((0.1 + 0.3) / 2, _dataset.GetStepData(new Dictionary<DateTime, double> { { Samples.Hour(0), 1 } },
                NetElementType.Link, Samples.Discharge, "L1-1", new List<double> { 0, 100, 75 }).Value, 9);
            // A step time the file doesn't hold, 00:30, makes the whole result null.
            Assert.Null(_dataset.GetStepData(new Dictionary<DateTime, double> { { Samples.Hour(0), 1 }, { Samples.Hour(0).AddMinutes(30), 1 } },
                NetElementType.Node, Samples.Level, "N1"));
        }

        [Fact]
        public void GetTimeSeriesStatisticWithoutFeatureIdsReadsTheRepositories()
        {
            // Without a statistic type, the call gives null.
            Assert.Null(_dataset.GetTimeSeriesStatistic(null, null, NetElementType.Node, Samples.Level));

            // The global maximum of 3.0 is N1's last value. Per-node values are keyed by a
            // chainage of NaN, since nodes have none.
            var max = _dataset.GetTimeSeriesStatistic(null, null, NetElementType.Node, Samples.Level, StatisticType.Max,
                DataItem.GlobalValue | DataItem.SpatialDistribution);
            Assert.Equal(3.0, max.GlobalValue);
            Assert.Equal(new[] { "N1", "N2", "N3" }, max.IndividualGridValue.Keys);
            Assert.Equal(2.8, max.IndividualGridValue["N2"][double.NaN]);
            // Per-link values are keyed by chainage, here 50 on L1-1, whose minimum is its first
            // value, 0.2.
            var min = _dataset.GetTimeSeriesStatistic(null, null, NetElementType.Link, Samples.Discharge, StatisticType.Min,
                DataItem.SpatialDistribution);
            Assert.Equal(0.2, min.IndividualGridValue["L1-1"][50]);
            var avg = _dataset.GetTimeSeriesStatistic(null, null, NetElementType.Node, Samples.Level, StatisticType.Avg,
                DataItem.SpatialDistribution);
            // N1's average is (1.0 + 1.5 + 2.0 + 2.5 + 3.0) / 5 = 2.0.
            Assert.Equal(10.0 / 5, avg.IndividualGridValue["N1"][double.NaN], 9);
            avg = _dataset.GetTimeSeriesStatistic(null, null, NetElementType.Node, Samples.Level, StatisticType.Avg);
            // The global average is the mean of the three node averages 2.0, 2.4 and 0.64, which
            // is 1.68.
            Assert.Equal((2.0 + 2.4 + 0.64) / 3, avg.GlobalValue, 9);
            // Feature ids limit the nodes read, so N3 alone gives its own average, 0.64.
            Assert.Equal(0.64, _dataset.GetTimeSeriesStatistic(new[] { "N3" }, null, NetElementType.Node, Samples.Level, StatisticType.Avg).GlobalValue, 9);
            Assert.Equal(0.9, _dataset.GetTimeSeriesStatistic(null, null, NetElementType.Node, Samples.Level, StatisticType.Max,
                DataItem.SpatialDistribution).IndividualGridValue["N3"][double.NaN]);
        }

        [Fact]
        public void GetTimeSeriesStatisticWithFeatureIdsReadsTheirSeries()
        {
            // Names the chainages to read for each reach and quantity id: L1-1's discharge at 0
            // and 100.
            var chainages = new ReachGridsMap { { "L1-1", new Dictionary<string, IList<double>> { { "Discharge", new List<double> { 0, 100 } } } } };

            // Only those two points are read: 0.1 at chainage 0 is the global minimum, 0.3 is the
            // minimum at 100, and no other chainage appears.
            var min = _dataset.GetTimeSeriesStatistic(new[] { "L1-1" }, chainages, NetElementType.Link, Samples.Discharge, StatisticType.Min);
            Assert.Equal(0.1, min.GlobalValue);
            Assert.Equal(new[] { 0.0, 100.0 }, min.IndividualGridValue["L1-1"].Keys);
            Assert.Equal(0.3, min.IndividualGridValue["L1-1"][100]);
            // The map names only a link, yet node ids still read their series: N1 and N3 average
            // (2.0 + 0.64) / 2 = 1.32.
            var avg = _dataset.GetTimeSeriesStatistic(new[] { "N1", "N3" }, chainages, NetElementType.Node, Samples.Level, StatisticType.Avg);
            Assert.Equal((2.0 + 0.64) / 2, avg.GlobalValue, 9);
            avg = _dataset.GetTimeSeriesStatistic(new[] { "N2" }, chainages, NetElementType.Node, Samples.Level, StatisticType.Avg);
            Assert.Equal(2.4, avg.GlobalValue, 9);
        }
    }
}
