// Stand-in for LANNOLOR.Services.TimeSeries: time series, their statistics, and the services over
// time series repositories.
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANNOLOR.Services.TimeSeries
{
    public class TimeSeriesData<TValue>
    {
        public IList<DateTime> DateTimes { get; set; } = new List<DateTime>();

        public IList<TValue> Values { get; set; } = new List<TValue>();
    }

    public class TimeSeries<TId, TValue>
    {
        public TimeSeries(TId id)
        {
            Id = id;
        }

        public TId Id { get; private set; }

        public TimeSeriesData<TValue> Data { get; } = new TimeSeriesData<TValue>();

        public IDictionary<string, object> Metadata { get; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// Each statistic is null for a series without values.
    /// </summary>
    public static class TimeSeriesDataEx
    {
        public static double? Minimum(this TimeSeriesData<double> data)
        {
            return data.Values.Select(v => (double?)v).Min();
        }

        public static double? Maximum(this TimeSeriesData<double> data)
        {
            return data.Values.Select(v => (double?)v).Max();
        }

        public static double? Average(this TimeSeriesData<double> data)
        {
            return data.Values.Select(v => (double?)v).Average();
        }
    }

    public interface ITimeSeriesRepository<TId, TValue>
    {
        IEnumerable<TId> GetIds();

        IEnumerable<TimeSeries<TId, TValue>> GetAll();

        /// <summary>
        /// A new copy of the series, or null for an id that isn't there.
        /// </summary>
        TimeSeries<TId, TValue> Get(TId id);
    }

    public interface IUpdatableTimeSeriesRepository<TId, TValue> : ITimeSeriesRepository<TId, TValue>
    {
        void Remove(TId id);

        void Update(TimeSeries<TId, TValue> timeSeries);

        void Update(IEnumerable<TimeSeries<TId, TValue>> timeSeriesList);
    }

    public interface IDiscreteTimeSeriesService<TId, TValue> : ITimeSeriesRepository<TId, TValue>
    {
        bool Exists(TId id);
    }

    public interface IUpdatableTimeSeriesService<TId, TValue> : IDiscreteTimeSeriesService<TId, TValue>, IUpdatableTimeSeriesRepository<TId, TValue>
    {
    }

    public class DiscreteTimeSeriesService<TId, TValue> : IDiscreteTimeSeriesService<TId, TValue>
    {
        private readonly ITimeSeriesRepository<TId, TValue> _repository;

        public DiscreteTimeSeriesService(ITimeSeriesRepository<TId, TValue> repository)
        {
            _repository = repository;
        }

        public IEnumerable<TId> GetIds()
        {
            return _repository.GetIds();
        }

        public IEnumerable<TimeSeries<TId, TValue>> GetAll()
        {
            return _repository.GetAll();
        }

        public TimeSeries<TId, TValue> Get(TId id)
        {
            return _repository.Get(id);
        }

        public bool Exists(TId id)
        {
            return GetIds().Contains(id);
        }
    }

    public class UpdatableTimeSeriesService<TId, TValue> : DiscreteTimeSeriesService<TId, TValue>, IUpdatableTimeSeriesService<TId, TValue>
    {
        private readonly IUpdatableTimeSeriesRepository<TId, TValue> _repository;

        public UpdatableTimeSeriesService(IUpdatableTimeSeriesRepository<TId, TValue> repository) : base(repository)
        {
            _repository = repository;
        }

        public void Remove(TId id)
        {
            _repository.Remove(id);
        }

        public void Update(TimeSeries<TId, TValue> timeSeries)
        {
            _repository.Update(timeSeries);
        }

        public void Update(IEnumerable<TimeSeries<TId, TValue>> timeSeriesList)
        {
            _repository.Update(timeSeriesList);
        }
    }
}
