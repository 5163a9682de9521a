// Stand-in for LANNOLOR.Services.GIS: features with their attributes, collections of them, and a
// service over a GIS repository.
using System.Collections.Generic;

namespace LANNOLOR.Services.GIS
{
    public class BoundingBox
    {
    }

    public class Feature
    {
        public IDictionary<string, object> AttributeValues { get; } = new Dictionary<string, object>();
    }

    public class FeatureCollection<TId>
    {
        public FeatureCollection(TId id, string name)
        {
            Id = id;
            Name = name;
        }

        public TId Id { get; private set; }

        public string Name { get; private set; }

        public IList<Feature> Features { get; } = new List<Feature>();

        public IDictionary<string, object> Metadata { get; } = new Dictionary<string, object>();
    }

    public interface IGisRepository<TId>
    {
        FeatureCollection<TId> Get(TId id);

        IEnumerable<FeatureCollection<TId>> GetAll();
    }

    public interface IGisService<TId> : IGisRepository<TId>
    {
    }

    public class GisService<TId> : IGisService<TId>
    {
        private readonly IGisRepository<TId> _repository;

        public GisService(IGisRepository<TId> repository)
        {
            _repository = repository;
        }

        public FeatureCollection<TId> Get(TId id)
        {
            return _repository.Get(id);
        }

        public IEnumerable<FeatureCollection<TId>> GetAll()
        {
            return _repository.GetAll();
        }
    }
}
