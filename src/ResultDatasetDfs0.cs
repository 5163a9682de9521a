/*
 * Exposes a dfs0 file as a result dataset, using the file path as both source and Id. A repository
 * over the file backs both the time-series service and the item and timestamp queries. Parsed
 * repository ids are cached in _ids for building item sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Generic.MikeZero;
using LANNOLOR.Services.Provider.MIKE;
using LANNOLOR.Services.TimeSeries;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;

namespace LANNOLOR.ResultPresenter.ResultDataService
{
	public class ResultDatasetDfs0 : ResultDataset
	{
		private readonly Dfs0TimeSeriesRepository _repository;
		private IEnumerable<Dfs0TimeSeriesRepositoryId> _ids;

		public ResultDatasetDfs0(string filePath)
		{
			DataSource = filePath;
			Id = filePath;
			_repository = new Dfs0TimeSeriesRepository(filePath) {DefaultLongId = true};
			TsDataService = new DiscreteTimeSeriesService<string,double>(_repository);
		}

		private IEnumerable<Dfs0TimeSeriesRepositoryId> GetAllIds()
		{
			if (_ids == null)
			{
				var allIds = _repository.GetIds();
				_ids = allIds.Select(Dfs0TimeSeriesRepositoryId.Parse);
			}
			return _ids;
		}

		public override IList<TsItemSet> GetTsItemSet()
		{
			// Each parsed id becomes one zero-dimensional item set.
			return GetAllIds().Select(name => TsItemSet.CreateType0D(name.EumQuantity as eumQuantity, name.ItemName, name.ItemNo)).ToList();
		}

		public override IList<DateTime> GetDateTimes(bool enforceComplete = false)
		{
			var dates = new List<DateTime>();

			var ids = _repository.GetIds();
			// Because of the break, only the first id's timestamps are collected, flattened into
			// one list; with no ids the result is empty.
			foreach (var id in ids)
			{
				var ts = _repository.GetDateTimes(id);
				dates.AddRange(ts.SelectMany(ts1 => ts1));
				break;
			}

			return dates;
		}
	}
}
