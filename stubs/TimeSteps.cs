// Stand-in for LANNOLOR.Services.TimeSteps: the data of one time step, and a service over a server
// that gives it.
using System;

namespace LANNOLOR.Services.TimeSteps
{
    public class TimeStep<TId, TData>
    {
        public TimeStep(TData data)
        {
            Data = data;
        }

        public TData Data { get; private set; }
    }

    public interface ITimeStepServer<TId, TStep>
    {
        TStep Get(TId id, DateTime time);
    }

    public interface ITimeStepService<TId, TStep> : ITimeStepServer<TId, TStep>
    {
    }

    public class TimeStepService<TId, TStep> : ITimeStepService<TId, TStep>
    {
        private readonly ITimeStepServer<TId, TStep> _server;

        public TimeStepService(ITimeStepServer<TId, TStep> server)
        {
            _server = server;
        }

        public TStep Get(TId id, DateTime time)
        {
            return _server.Get(id, time);
        }
    }
}
