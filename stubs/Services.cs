// Stand-in for LANNOLOR.Services: entities, the repositories that hold them and a service over a
// repository.
using System.Collections.Generic;
using System.Linq;

namespace LANNOLOR.Services
{
    public interface IEntity<TId>
    {
        TId Id { get; }
    }

    public interface IDiscreteRepository<TEntity, TId>
    {
        IEnumerable<TEntity> GetAll();

        TEntity Get(TId id);
    }

    public interface IUpdatableRepository<TEntity, TId> : IDiscreteRepository<TEntity, TId>
    {
        void Add(TEntity entity);

        void Remove(TId id);

        void Update(TEntity entity);
    }

    public abstract class BaseDiscreteRepository<TEntity, TId> : IDiscreteRepository<TEntity, TId> where TEntity : IEntity<TId>
    {
        public abstract IEnumerable<TEntity> GetAll();

        public virtual TEntity Get(TId id)
        {
            return GetAll().FirstOrDefault(e => Equals(e.Id, id));
        }
    }

    public class BaseUpdatableService<TEntity, TId>
    {
        private readonly IUpdatableRepository<TEntity, TId> _repository;

        public BaseUpdatableService(IUpdatableRepository<TEntity, TId> repository)
        {
            _repository = repository;
        }

        public IEnumerable<TEntity> GetAll()
        {
            return _repository.GetAll();
        }

        public TEntity Get(TId id)
        {
            return _repository.Get(id);
        }

        public void Add(TEntity entity)
        {
            _repository.Add(entity);
        }

        public void Update(TEntity entity)
        {
            _repository.Update(entity);
        }

        public void Remove(TId id)
        {
            _repository.Remove(id);
        }
    }
}
