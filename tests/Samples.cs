/*
 * Gives the tests their shared inputs: paths to the sample files beside the test binaries, the
 * water level and discharge quantities, ids of one node series and one reach series, and helpers
 * for step times and writable copies.
 */
using System;
using System.IO;
using LANNOLOR.Generic.MikeZero;
using LANNOLOR.Mike1D.Generic;

namespace LANNOLOR.ResultPresenter.ResultDataService.Tests
{
    /// <summary>
    /// The example's input files, and the quantities and times they hold.
    /// </summary>
    internal static class Samples
    {
        public static readonly string Res1D = Path.Combine(AppContext.BaseDirectory, "data", "sample.res1d");
        public static readonly string Dfs0 = Path.Combine(AppContext.BaseDirectory, "data", "sample.dfs0");

        public static readonly IQuantity Level = new Quantity("WaterLevel", new eumQuantity(eumItem.eumIWaterLevel, eumUnit.eumUmeter));
        public static readonly IQuantity Discharge = new Quantity("Discharge", new eumQuantity(eumItem.eumIDischarge, eumUnit.eumUm3PerSec));

        /// <summary>
        /// Series ids join quantity id, EUM item, unit, element type, element id and, for reaches,
        /// chainage, with semicolons.
        /// </summary>
        public const string NodeSeries = "WaterLevel;eumIWaterLevel;eumUmeter;Node;N1";
        public const string ReachSeries = "Discharge;eumIDischarge;eumUm3PerSec;Link;L1-1;50";

        /// <summary>
        /// Hour(n) is n o'clock on the one fixed day of the samples; the tests build every expected
        /// step time with it.
        /// </summary>
        public static DateTime Hour(int hour)
        {
            return new DateTime(2024, 1, 1, hour, 0, 0);
        }

        /// <summary>
        /// A copy of sample.res1d in a new temp folder, for tests that write.
        /// </summary>
        public static string CopyRes1D(string name)
        {
            // A new GUID folder for each call keeps copies apart, so copies with the same name, or
            // a target built next to one, never collide.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name + ".res1d");
            File.Copy(Res1D, path);
            return path;
        }
    }
}
