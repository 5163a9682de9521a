/*
 * Contracts for result datasets: each dataset is an entity with a string key whose series are read
 * through a discrete time series service, and the 2D and vector interfaces extend it, the vector
 * one adding nothing.
 */
using System;
using System.Collections.Generic;
using LANNOLOR.Services;
using LANNOLOR.Services.GIS;
using LANNOLOR.Services.TimeSeries;

namespace LANNOLOR.ResultPresenter.ResultDataService.Interface
{
    public interface IResultDataset : IEntity<string>
    {
        string DataSource { get; }

        DateTime LastModifyDate { get; }

        TsFileType ResultType { get; }

        float GetDeleteValue();

        bool SetTsFilter(DateTime begin, DateTime end, int loadEvery, IList<TsItemSet> tsItems);

        IDiscreteTimeSeriesService<string, double> TsDataService { get; }
    }

    public interface IResultDataset2D : IResultDataset
    {
        BoundingBox BoundingBox { get; }

        string CoordinateSystem { get; }
    }

    public interface IResultDatasetVector : IResultDataset
    {
    }
}
