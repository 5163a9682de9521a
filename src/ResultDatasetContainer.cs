/*
 * Holds result datasets in memory, keyed by each dataset's Id, and serves them through the
 * repository base class and the updatable-repository interface.
 */
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.Services;
using System.Collections.Generic;

namespace LANNOLOR.ResultPresenter.ResultDataService
{
	public class ResultDatasetContainer : BaseDiscreteRepository<IResultDataset, string>, IUpdatableRepository<IResultDataset, string>
	{
		private readonly IDictionary<string, IResultDataset> _datasets;
		public ResultDatasetContainer()
		{
			_datasets = new Dictionary<string, IResultDataset>();
		}

		public override IEnumerable<IResultDataset> GetAll()
		{
			return _datasets.Values;
		}

		public void Add(IResultDataset entity)
		{
			// Dictionary.Add throws if a dataset with the same Id is already stored.
			_datasets.Add(entity.Id, entity);
		}

		public void Remove(string id)
		{
			_datasets.Remove(id);
		}

		public void Update(IResultDataset entity)
		{
			// An Id that is not stored is ignored rather than added.
			if (_datasets.ContainsKey(entity.Id))
			{
				_datasets[entity.Id] = entity;
			}
		}
	}
}
