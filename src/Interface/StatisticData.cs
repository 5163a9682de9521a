using System;
using System.Collections.Generic;
using LANNOLOR.Mike1D.Generic;

namespace LANNOLOR.ResultPresenter.ResultDataService.Interface
{
    public class StatisticData
    {
        [Flags]
        public enum DataItem
        {
            GlobalValue = 1,
            SpatialDistribution = 2
        }

        public StatisticData(NetElementType netType, IQuantity q, StatisticType statType)
        {
            NetType = netType;
            Q = q;
            StatType = statType;
            IndividualGridValue = new Dictionary<string, IDictionary<double, double>>();
        }

        public IQuantity Q { get; private set; }

        public NetElementType NetType { get; private set; }

        public StatisticType StatType { get; private set; }

        /// <summary>
        /// The data items computed so far.
        /// </summary>
        public DataItem DataItems { get; set; }

        public double GlobalValue { get; set; }

        /// <summary>
        /// Element id to chainage to value.
        /// </summary>
        public IDictionary<string, IDictionary<double, double>> IndividualGridValue { get; private set; }
    }

    /// <summary>
    /// Reach id to quantity id to the chainages of the reach's grid points, as the caller fills it.
    /// </summary>
    public class ReachGridsMap : Dictionary<string, IDictionary<string, IList<double>>>
    {
        public IList<double> GetChainages(string reachId, IQuantity q)
        {
            IDictionary<string, IList<double>> quantities;
            IList<double> chainages;
            return TryGetValue(reachId, out quantities) && quantities.TryGetValue(q.Id, out chainages) ? chainages : null;
        }
    }
}
