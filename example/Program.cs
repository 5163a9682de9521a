/*
 * Registers both datasets with one ResultsServer and reads them back through it. It first lists
 * each dataset in turn, then looks the .res1d dataset up again by its path and casts it to its
 * concrete type for the node queries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANNOLOR.ResultPresenter.ResultDataService;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;

// Opens a .res1d and a .dfs0 file (the sample files when none are given) behind a ResultsServer,
// and prints their items and time axes, one node's step value and one quantity's maximum.
var folder = Path.Combine(AppContext.BaseDirectory, "data");
// A first argument replaces only the .res1d path and a second only the .dfs0 one; with no
// arguments both come from the data folder under the application's base directory.
var res1DFile = args.Length > 0 ? args[0] : Path.Combine(folder, "sample.res1d");
var dfs0File = args.Length > 1 ? args[1] : Path.Combine(folder, "sample.dfs0");

var server = new ResultsServer(new ResultDatasetContainer());
server.Add(new ResultDatasetRes1D(res1DFile));
server.Add(new ResultDatasetDfs0(dfs0File));

foreach (ResultDataset dataset in server.GetAll())
{
    Console.WriteLine(dataset.DataSource);
    foreach (var item in dataset.GetTsItemSet())
    {
        Console.WriteLine("  item {0} {1} {2} ({3}){4}", item.ItemNumber, item.NetType, item.Q.Id, item.Q.EumQuantity.Item,
            item.ItemGroup == TsItemSet.Group.Derived ? " derived" : "");
    }
    var times = dataset.GetDateTimes();
    // First() and Last() throw when a dataset has no time steps.
    Console.WriteLine("  {0} time steps, {1:s} to {2:s}", times.Count, times.First(), times.Last());
}

// The cast throws when the dataset returned for this path isn't a ResultDatasetRes1D.
var res1D = (ResultDatasetRes1D)server.Get(res1DFile);
// First throws when no item of the .res1d is on nodes.
var level = res1D.GetTsItemSet().First(i => i.NetType == NetElementType.Node);
// Takes the ID of the first feature in the first Node collection; as gives null when that
// attribute isn't a string.
var node = res1D.GetNetFeatures()[NetElementType.Node][0].Features[0].AttributeValues["ID"] as string;
var first = res1D.GetDateTimes().First();
var value = res1D.GetStepData(new Dictionary<DateTime, double> { { first, 1 } }, NetElementType.Node, level.Q, node);
Console.WriteLine("{0} of node {1} at {2:s}: {3}", level.Q.Id, node, first, value);
var max = res1D.GetTimeSeriesStatistic(null, null, NetElementType.Node, level.Q, StatisticType.Max);
Console.WriteLine("Maximum {0} of the nodes: {1}", level.Q.Id, max.GlobalValue);
