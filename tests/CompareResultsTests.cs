/*
 * Checks how one res1d result is compared with another. The first file's series are copied to a
 * difference file in the same folder. Each series kept in that copy gets first-minus-second values
 * over its first count steps. Series that can't be paired, or that fall outside a filter, are
 * removed and reported in a .log file beside the target. Each test works on fresh temp copies of
 * the sample, and the constructor doubles every value of the second copy, so a difference shows
 * which two steps were paired. The last two tests cover the file-name and log helpers on their
 * own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.Services.Provider.MIKE;
using Xunit;
using LogType = LANNOLOR.ResultPresenter.ResultDataService.Result1DEx.LogType;

namespace LANNOLOR.ResultPresenter.ResultDataService.Tests
{
    public class CompareResultsTests
    {
        /// <summary>
        /// A weir series at chainage 0, used to show that structures are differenced like reaches
        /// and that the type filter drops them.
        /// </summary>
        private const string WeirSeries = "Discharge;eumIDischarge;eumUm3PerSec;Weir;W1-1;0";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own pair of temp copies
        /// and never writes to the shared sample.
        /// </summary>
        private readonly string _first = Samples.CopyRes1D("first");
        private readonly string _second = Samples.CopyRes1D("second");
        private readonly string _target;

        public CompareResultsTests()
        {
            // The target sits in the first copy's own folder, and so does its log, whose name the
            // tests build by changing the target's extension.
            _target = Path.Combine(Path.GetDirectoryName(_first), "difference.res1d");
            var second = new Res1DTimeSeriesRepository(_second);
            // Doubling every value of the second copy makes each difference the first value minus
            // twice a sample value. ToList runs the edit before Update takes the list.
            second.Update(second.GetAll().Select(ts =>
            {
                ts.Data.Values = ts.Data.Values.Select(v => 2 * v).ToList();
                return ts;
            }).ToList());
        }

        private IList<double> Difference(string id)
        {
            // Opens the written target anew on each call, so each assertion reads the values
            // stored in the file.
            return new ResultDatasetRes1D(_target).TsDataService.Get(id).Data.Values;
        }

        private void Compare(int startIndex1, int startIndex2, int count, List<TsItemSet> typeFilter = null, List<DateTime> timestepFilter = null)
        {
            // startIndex1 and startIndex2 give the first step taken from each file, and count
            // gives how many pairs are differenced.
            new ResultDatasetRes1D(_first).CompareResults(new ResultDatasetRes1D(_second), startIndex1, startIndex2, count, _target,
                null, typeFilter, timestepFilter);
        }

        [Fact]
        public void WritesDifferencesPairingGridPointsByChainage()
        {
            // Pairs first step 1 with second step 2, then 2 with 3, then 3 with 4. For the reach
            // series, target step 0 gets 0.4 - 2 × 0.6 = 0.4 - 1.2, and steps 3 and 4 keep the
            // first file's 0.8 and 1.0.
            Compare(1, 2, 3);

            Assert.Equal(new[] { 0.4 - 1.2, 0.6 - 1.6, 0.8 - 2.0, 0.8, 1.0 }, Difference(Samples.ReachSeries));
            Assert.Equal(new[] { 0.5 - 1.4, 0.7 - 1.8, 0.9 - 2.2, 0.9, 1.1 }, Difference("Discharge;eumIDischarge;eumUm3PerSec;Link;L1-1;100"));
            Assert.Equal(new[] { 1.5 - 4.0, 2.0 - 5.0, 2.5 - 6.0, 2.5, 3.0 }, Difference(Samples.NodeSeries));
            Assert.Equal(new[] { 0.0 - 0.2, 0.1 - 0.4, 0.2 - 0.2, 0.2, 0.1 }, Difference(WeirSeries));
            // Every series is paired and every step exists, so no log file is expected.
            Assert.False(File.Exists(Path.ChangeExtension(_target, ".log")));
        }

        [Fact]
        public void WritesZeroAndLogsSkippedPastTheEndOfTheSecondFile()
        {
            // Cuts the second copy down to its first three steps, so its step 3 is past the end in
            // the comparison below.
            new Res1DTimeSeriesRepository(_second).AlterTimesteps(new[] { Samples.Hour(0), Samples.Hour(1), Samples.Hour(2) }, _second);

            // The third pair needs second step 3, which no longer exists. The target gets 0 at
            // step 2, plus a Skipped line giving the series id and the first file's time for that
            // step.
            Compare(0, 1, 3);

            Assert.Equal(new[] { 1.0 - 3.0, 1.5 - 4.0, 0, 2.5, 3.0 }, Difference(Samples.NodeSeries));
            Assert.Contains("Skipped; " + Samples.NodeSeries + "; 2024-01-01T02:00:00.0000000\r\n", File.ReadAllText(Path.ChangeExtension(_target, ".log")));
        }

        [Fact]
        public void RemovesAndLogsSeriesOutsideTheTypeFilterOrMissingFromTheSecondFile()
        {
            // Drops node N3's water level from the second copy, so that series can't be paired.
            new Res1DTimeSeriesRepository(_second).Remove("WaterLevel;eumIWaterLevel;eumUmeter;Node;N3");
            var nodeLevel = TsItemSet.CreateType2D(NetElementType.Node, Samples.Level, TsItemSet.Group.Measured);

            // Only node water levels pass the filter. Series of other types are removed with
            // Skipped lines, and N3 is removed with a Nonexisting line.
            Compare(0, 0, 1, new List<TsItemSet> { nodeLevel });

            var ids = new ResultDatasetRes1D(_target).TsDataService.GetIds();
            Assert.Equal(new[] { Samples.NodeSeries, "WaterLevel;eumIWaterLevel;eumUmeter;Node;N2" }, ids);
            var log = File.ReadAllLines(Path.ChangeExtension(_target, ".log"));
            Assert.Contains("Nonexisting; WaterLevel;eumIWaterLevel;eumUmeter;Node;N3", log);
            Assert.Contains("Skipped; " + WeirSeries, log);
            Assert.Equal(7, log.Count(l => l.StartsWith(LogType.Skipped + "; ")));
        }

        [Fact]
        public void RemovesAndLogsSeriesOfATypeThatIsNotPaired()
        {
            const string orifice = "Discharge;eumIDischarge;eumUm3PerSec;Orifice;O1-1;0";
            // Adds an orifice quantity and a five-value series to the first copy only, by editing
            // its text, so the second file has nothing to pair them with.
            File.WriteAllText(_first, File.ReadAllText(_first)
                .Replace("\"Quantities\": [", "\"Quantities\": [{\"Type\": \"Orifice\", \"Id\": \"Discharge\", \"Item\": \"eumIDischarge\", \"Unit\": \"eumUm3PerSec\"},")
                .Replace("\"Values\": {", "\"Values\": {\"" + orifice + "\": [1, 2, 3, 4, 5],"));

            Compare(0, 0, 1);

            // The unpaired orifice series is gone from the target and logged as Nonexisting, while
            // paired series are still differenced: N1 at step 0 is 1.0 - 2 × 1.0.
            Assert.Null(new ResultDatasetRes1D(_target).TsDataService.Get(orifice));
            Assert.Contains("Nonexisting; " + orifice, File.ReadAllLines(Path.ChangeExtension(_target, ".log")));
            Assert.Equal(1.0 - 2.0, Difference(Samples.NodeSeries)[0]);
        }

        [Fact]
        public void ThrowsWhenTheDifferencesCannotBeWritten()
        {
            // Derived series are served only when asked for, so the copy, opened plainly, can't take them.
            var first = new ResultDatasetRes1D(_first);
            var second = new ResultDatasetRes1D(_first);
            foreach (var dataset in new[] { first, second })
            {
                dataset.SetTsFilter(default(DateTime), default(DateTime), 0, dataset.GetTsItemSet().Where(i => i.Q.Id == "FlowVelocity").ToList());
            }

            // ThrowsAny accepts any exception type, so the test fixes only that the failed write
            // reaches the caller.
            Assert.ThrowsAny<Exception>(() => first.CompareResults(second, 0, 0, 1, _target));
        }

        [Fact]
        public void KeepsOnlyTheFilteredTimeStepsInTheCopy()
        {
            // Only hours 0 and 3 stay in the copy. Step 0 is differenced, and the other step keeps
            // the first file's hour-3 value of 2.5.
            Compare(0, 0, 1, null, new List<DateTime> { Samples.Hour(0), Samples.Hour(3) });

            Assert.Equal(new[] { Samples.Hour(0), Samples.Hour(3) }, new ResultDatasetRes1D(_target).GetDateTimes());
            Assert.Equal(new[] { 1.0 - 2.0, 2.5 }, Difference(Samples.NodeSeries));
        }

        [Fact]
        public void CreateUniqueFileNameNumbersATakenPath()
        {
            // A path that is free comes back unchanged.
            Assert.Equal(_target, Result1DEx.CreateUniqueFileName(_target));
            File.WriteAllText(_target, "");
            File.WriteAllText(Path.ChangeExtension(_target, null) + "(1).res1d", "");

            // With the plain name and its (1) variant both taken, the (2) variant is returned.
            // ChangeExtension with null strips .res1d to build these names.
            Assert.Equal(Path.ChangeExtension(_target, null) + "(2).res1d", Result1DEx.CreateUniqueFileName(_target));
        }

        [Fact]
        public void WriteLogAppendsOneLine()
        {
            var log = Path.ChangeExtension(_target, ".log");
            Result1DEx.WriteLog(log, new Result1DEx.LogMessage { LogType = LogType.Nonexisting, Message = "a" });
            // A message with no LogType set is written as Info. Each call appends one line ending
            // in \r\n, so the file holds both lines in call order.
            Result1DEx.WriteLog(log, new Result1DEx.LogMessage { Message = "b" });

            Assert.Equal("Nonexisting; a\r\nInfo; b\r\n", File.ReadAllText(log));
        }
    }
}
