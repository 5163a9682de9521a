/*
 * Keeps a list of per-time-step request packages that pairs each step time with a quantity, net
 * element type and step data. It also averages values from them. The list's SetIfDifferent
 * rebuilds the packages only when a requested time has no matching package. Its GetStepValue then
 * finds the package for each weighted time and combines the results. Each package averages over
 * the chainages it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Mike1D.Generic;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.Services.Provider.MIKE;
using LANNOLOR.Services.TimeSteps;
using Location = LANNOLOR.Services.Provider.MIKE.Res1DTimeStepData.Location;

namespace LANNOLOR.ResultPresenter.ResultDataService
{
    internal class TimeStepDataPackageList : List<TimeStepDataPackage>
    {
        public TimeStepDataPackageList()
        {
            // The list starts with one package stamped with the current time, with no quantity and
            // no step data.
            Add( new TimeStepDataPackage(DateTime.Now));
        }

        /// <summary>
        /// Returns true and replaces every package when any time in dtList lacks a package with the
        /// same quantity and type. Extra stored packages alone cause no rebuild, and an empty
        /// dtList changes nothing. Duplicate times produce duplicate packages. New packages carry
        /// no step data.
        /// </summary>
        public bool SetIfDifferent(IList<DateTime> dtList, IQuantity q, NetElementType t)
        {
            bool isDifferent = false;
            foreach(var dt in dtList)
            {
                if(!this.Any(p => p.StepDateTime == dt && Equals(p.Q, q) && p.NetType == t))
                {
                    isDifferent = true;
                }
            }
            if(isDifferent)
            {
                Clear();
                foreach (var dt in dtList)
                {
                    Add(new TimeStepDataPackage(dt, q, t));
                }
            }
            return isDifferent;
        }

        /// <summary>
        /// Returns a weighted mean, where each key is a step time and each value is its weight. For
        /// example, weights 1 and 3 on values 10 and 20 give (10 + 60) / 4 = 17.5. It returns null
        /// as soon as any time has no package or no value.
        /// </summary>
        public double? GetStepValue(IDictionary<DateTime, double> dTimes, string fid, IList<double> chainages = null)
        {
            var value = 0.0;
            TimeStepDataPackage p;
            double? tmp;
            var dts = 0.0;
            foreach (var dt in dTimes)
            {
                // When several packages share a time, the first one is used.
                p = this.FirstOrDefault( x => x.StepDateTime == dt.Key);
                if (p == null)
                {
                    return null;
                }
                tmp = p.GetStepValue(fid, chainages);
                if (!tmp.HasValue)
                {
                    return null;
                }
                value += dt.Value * (double)tmp;
                dts += dt.Value;
            }
            // An empty dictionary yields 0/0, which is NaN.
            return value/dts;
        }
    }

    internal class TimeStepDataPackage
    {
        public IQuantity Q { get; set; }
        public DateTime StepDateTime { get; set; }
        public NetElementType NetType { get; set; }
        public TimeStep<string, Res1DTimeStepData> TSStepData { get; set; }

        public TimeStepDataPackage(DateTime dt, IQuantity q = null, NetElementType t = default(NetElementType), TimeStep<string, Res1DTimeStepData> data = null)
        {
            Q = q;
            NetType = t;
            StepDateTime = dt;
            TSStepData = data;
        }

        /// <summary>
        /// Only the identifying fields change; TSStepData is kept as it was.
        /// </summary>
        public bool SetIfDifferent(DateTime dt, IQuantity q, NetElementType t)
        {
            if(Equals(Q, q) && StepDateTime == dt && NetType == t)
            {
                return false;
            }

            Q = q;
            NetType = t;
            StepDateTime = dt;
            return true;
        }

        public double? GetStepValue(string fid, IList<double> chainages)
        {
            double outValue =0.0;
            Res1DNetElementType t = GeoTypeEx.GetRes1DNetType(NetType);
            var data = TSStepData.Data.LocationData;

            // Without chainages, the value is looked up at the location whose chainage is null.
            if(chainages == null)
            {
                Location lo = new Location(fid, t, null);
                if(data.ContainsKey(lo))
                {
                    return data[lo];
                }
            }
            else
            {
                // Chainages missing from the data are skipped, and the rest are averaged without
                // weights. For example, found values 2 and 4 from three chainages give 3.
                var c = 0;
                foreach (double chainage in chainages)
                {
                    Location lo = new Location(fid, t, chainage);
                    if (data.ContainsKey(lo))
                    {
                        outValue += data[lo];
                        c++;
                    }
                }
                if(c > 0)
                {
                    return outValue / c;
                }
            }
            
            // Also reached when no chainage was found.
            return null;
        }
    }
}
