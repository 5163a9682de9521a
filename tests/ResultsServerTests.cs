/*
 * Checks the server that holds datasets keyed by file path. Get finds a dataset by its path or
 * gives null, and GetAll keeps insertion order. Adding a second dataset for a path already held
 * throws ArgumentException, Update replaces a held dataset but doesn't add one whose path is
 * unknown, and Remove drops a dataset by path.
 */
using System;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using Xunit;

namespace LANNOLOR.ResultPresenter.ResultDataService.Tests
{
    public class ResultsServerTests
    {
        [Fact]
        public void HoldsDatasetsByIdBehindTheService()
        {
            var server = new ResultsServer(new ResultDatasetContainer());
            var res1D = new ResultDatasetRes1D(Samples.Res1D);
            var dfs0 = new ResultDatasetDfs0(Samples.Dfs0);
            server.Add(res1D);
            server.Add(dfs0);

            Assert.Same(res1D, server.Get(Samples.Res1D));
            Assert.Equal(new IResultDataset[] { res1D, dfs0 }, server.GetAll());
            Assert.Throws<ArgumentException>(() => server.Add(new ResultDatasetDfs0(Samples.Dfs0)));

            var replacement = new ResultDatasetDfs0(Samples.Dfs0);
            server.Update(replacement);
            server.Update(new ResultDatasetDfs0("unknown.dfs0"));
            Assert.Same(replacement, server.Get(Samples.Dfs0));
            Assert.Null(server.Get("unknown.dfs0"));

            server.Remove(Samples.Res1D);
            Assert.Equal(new IResultDataset[] { replacement }, server.GetAll());
        }
    }
}
