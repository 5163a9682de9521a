/*
 * Exposes a repository of result datasets keyed by string through the shared updatable-service
 * base, which the constructor hands the repository to; this class adds no behaviour of its own.
 */
using LANNOLOR.Mike1D.Generic;
using LANNOLOR.Mike1D.ResultDataAccess;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.Services;
using LANNOLOR.Services.Provider.MIKE;
using LANNOLOR.Services.TimeSteps;
using Location = LANNOLOR.Services.Provider.MIKE.Res1DTimeStepData.Location;
using System.Collections.Concurrent;

namespace LANNOLOR.ResultPresenter.ResultDataService
{
    public class ResultsServer : BaseUpdatableService<IResultDataset, string>
    {
        public ResultsServer(IUpdatableRepository<IResultDataset, string> repository) : base(repository)
        {
        }
    }
}
