/*
 * Converts between network element type enums, matches time series ids against item sets, and
 * defines abstract base classes for result datasets. The mapping helpers feed the matching
 * helpers, which parse Res1D and Dfs0 ids and compare their element type and EUM quantity with a
 * TsItemSet. CompareResults copies the first Res1D result file and keeps only the series it can
 * pair with the second file. In each kept series it overwrites values with first-minus-second
 * differences. Every series it removes or slot it cannot compute is logged through WriteLog.
 */
using System;
using System.Collections.Generic;
using LANNOLOR.Generic.MikeZero;
using LANNOLOR.Mike1D.ResultDataAccess;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.Services;
using LANNOLOR.Services.Provider.MIKE;
using LANNOLOR.Services.TimeSeries;
using LANNOLOR.Services.GIS;
using LANNOLOR.Mike1D.Generic;
using System.Linq;
using System.IO;

namespace LANNOLOR.ResultPresenter.ResultDataService
{
    public static class GeoTypeEx
    {

        /// <summary>
        /// Mapping read in both directions: GetRes1DNetType looks up by key, and GetNetElementType
        /// scans the values. None maps to Global, and CurbInlet has no entry.
        /// </summary>
        private static IDictionary<NetElementType, Res1DNetElementType> _elementTypeDic = new Dictionary<NetElementType, Res1DNetElementType>
        {
            {NetElementType.Catchment, Res1DNetElementType.RunOffCatchment},
            {NetElementType.Link, Res1DNetElementType.Link},
            {NetElementType.Weir, Res1DNetElementType.Weir},
            {NetElementType.Pump, Res1DNetElementType.Pump},
            {NetElementType.Orifice, Res1DNetElementType.Orifice},
            {NetElementType.Valve, Res1DNetElementType.Valve},
            {NetElementType.Node, Res1DNetElementType.Node},
            {NetElementType.None, Res1DNetElementType.Global}
        };


        /// <summary>
        /// Only the Node, Link and RunoffCathment feature classes have a mapping; every other
        /// feature class gives NetElementType.None.
        /// </summary>
        public static NetElementType Convert2NetType(this Res1DGisId.Res1DFeatureClassType geoType)
        {
            var defType = NetElementType.None;

            switch(geoType)
            {
                case Res1DGisId.Res1DFeatureClassType.Node:
                    defType = NetElementType.Node;
                    break;
                case Res1DGisId.Res1DFeatureClassType.Link:
                    defType = NetElementType.Link;
                    break;
                case Res1DGisId.Res1DFeatureClassType.RunoffCathment:
                    defType = NetElementType.Catchment;
                    break;
            }

            return defType;
        }

        /// <summary>
        /// Names must match exactly and case-sensitively, and both "Overflow Weir" and "Weir" give
        /// Weir. An unknown name or a null string matches no case and gives None.
        /// </summary>
        public static NetElementType Convert2NetType(this string structType)
        {
            var netElementType = NetElementType.None;

            switch (structType)
            {

                case "Overflow Weir":
                    netElementType = NetElementType.Weir;
                    break;

                case "Weir":
                    netElementType = NetElementType.Weir;
                    break;

                case "Pump":
                    netElementType = NetElementType.Pump;
                    break;

                case "Link":
                    netElementType = NetElementType.Link;
                    break;

                case "Orifice":
                    netElementType = NetElementType.Orifice;
                    break;

                case "Valve":
                    netElementType = NetElementType.Valve;
                    break;

                case "Curb Inlet":
                    netElementType = NetElementType.CurbInlet;
                    break;
            }

            return netElementType;
        }

        /// <summary>
        /// Linear scan of the map for the first entry with this value. A type with no entry makes
        /// FirstOrDefault return the enum's zero value.
        /// </summary>
        public static NetElementType GetNetElementType(this Res1DNetElementType geoType)
        {
            return _elementTypeDic.Where(t => t.Value.Equals(geoType))
                .Select(t => t.Key)
                .FirstOrDefault();
        }

        public static bool IsGlobal(this Res1DNetElementType geoType)
        {
            return geoType == Res1DNetElementType.Global;
        }

        /// <summary>
        /// A type missing from the map, such as CurbInlet, throws InvalidDataException instead of
        /// returning a fallback.
        /// </summary>
        public static Res1DNetElementType GetRes1DNetType(this NetElementType geoType)
        {
            if(_elementTypeDic.ContainsKey(geoType))
            {
                return _elementTypeDic[geoType];
            }
            throw new InvalidDataException();
        }
    }

    public static class ProviderMikeHelper
    {
        /// <summary>
        /// Cross join of item sets and ids. An id is added once for every item set it matches, so
        /// an id matched by two sets appears twice, ordered by item set and then by id.
        /// </summary>
        public static IList<string> GetMatched(this IEnumerable<TsItemSet> candidateTsItemSets, IEnumerable<string> tsDataIds)
        {
            return (from ti in candidateTsItemSets
                    from tsDataId in tsDataIds
                    where ti.Match(tsDataId)
                    select tsDataId).ToList();
        }

        /// <summary>
        /// The file type encoded in the id picks the rule. Dfs0 ids need the same item number and
        /// EUM item, Res1D ids go to ContainsRes1DId, and any other file type never matches.
        /// </summary>
        public static bool Match(this TsItemSet tsItem, string tsDataId)
        {
            var repositoryId = TsDataId.GetRepositoryId(tsDataId);

            var fileType = TsDataId.GetFileType(tsDataId);

            if (fileType == TsFileType.Dfs0)
            {
                var id = Dfs0TimeSeriesRepositoryId.Parse(repositoryId);
                return (tsItem.ItemNumber == id.ItemNo) && (tsItem.Q.EumQuantity.Item == id.EumQuantity.Item);
            }
            
            if (fileType == TsFileType.Res1D)
            {
                return tsItem.ContainsRes1DId(repositoryId);
            }
            return false;
        }

        public static bool ContainsRes1DId(this TsItemSet tsItem, string tsRepositoryId)
        {
            var id = Res1DTimeSeriesId.Parse(tsRepositoryId);
            return ContainsRes1DId(tsItem, id);
        }

        /// <summary>
        /// Requires equal net element type, quantity id, EUM unit and EUM item. The element's
        /// object id and chainage are not compared, so series of every element with that quantity
        /// match.
        /// </summary>
        public static bool ContainsRes1DId(this TsItemSet tsItem, Res1DTimeSeriesId tsRepositoryId)
        {
            var netType = tsRepositoryId.Type.GetNetElementType();
            return (tsItem.NetType == netType) && (tsItem.Q.Id == tsRepositoryId.Quantity.Id)
                   && (tsItem.Q.EumQuantity.Unit == tsRepositoryId.Quantity.EumQuantity.Unit)
                   && (tsItem.Q.EumQuantity.Item == tsRepositoryId.Quantity.EumQuantity.Item);
        }

        /// <summary>
        /// Parsing happens before filtering, so one id that does not parse throws for the whole
        /// list. Each match becomes a TsDataId with a null first argument and an ElementId of
        /// object id and chainage, where a missing chainage, as for a node, becomes NaN.
        /// </summary>
        public static IList<TsDataId> GetRes1DIds(IEnumerable<string> tsRepositoryIds, TsItemSet tsItem)
        {
            IEnumerable<Res1DTimeSeriesId> resIds =
                tsRepositoryIds.Select(Res1DTimeSeriesId.Parse)
                    .Where(id => ContainsRes1DId(tsItem, id));

            return resIds.Select(id => new TsDataId(null,
                                                    new ElementId(id.ObjId,
                                                                  id.Chainage ?? double.NaN),
                                                    id.Quantity,
                                                    id.Type.GetNetElementType())).ToList();
        }

        /// <summary>
        /// Builds the string form of a time step id; Match below parses such a string back.
        /// </summary>
        public static string GetTsStepId(Res1DNetElementType type, string quantityId, eumItem item, eumUnit unit)
        {
            return new Res1DTimeStepId(type, quantityId, item, unit).ToString();
        }

        /// <summary>
        /// True only when both the quantity and the element type of the parsed step id equal the
        /// given ones.
        /// </summary>
        public static bool Match(string stepId, Res1DNetElementType nType, IQuantity q)
        {
            var id = Res1DTimeStepId.Parse(stepId);
            return (id.Quantity.Equals(q) && (id.Type == nType));
        }
        
        /// <summary>
        /// Returns ElementId.Null when either the type or the quantity differs; otherwise returns
        /// the element with NaN standing for a missing chainage.
        /// </summary>
        public static ElementId GetMatchedId(string tsId, Res1DNetElementType nType, IQuantity q)
        {
            var id = Res1DTimeSeriesId.Parse(tsId);
            if ((id.Type != nType) || !id.Quantity.Equals(q))
            {
                return ElementId.Null;
            }
            return new ElementId(id.ObjId, id.Chainage ?? double.NaN);
        }
    }

	/// <summary>
	/// Provide result data in time series. The soultion file is in specific format.
	/// </summary>
	/// <seealso cref="LANNOLOR.ResultPresenter.ResultDataService.Interface.IResultDataset" />
	public abstract class ResultDataset : IResultDataset
	{
        #region abstract method

	    public abstract IList<TsItemSet> GetTsItemSet();

	    public abstract IList<DateTime> GetDateTimes(bool enforceComplete = false);

		#endregion

		#region IResultDataset Members

        /// <summary>
        /// Gets solution file.
        /// </summary>
        public string DataSource { get; protected set; }

	    public DateTime LastModifyDate { get; protected set; }

	    /// <summary>
		/// Gets result data type, time series, for time series.
		/// </summary>
		/// <value>The type of the result.</value>
        public TsFileType ResultType { get; protected set; }

        /// <summary>
        /// The base implementation reports NaN as the delete value; subclasses can override it.
        /// </summary>
        public virtual float GetDeleteValue()
        {
            return Single.NaN;
        }

        /// <summary>
        /// The base implementation ignores every argument and returns false to report that no
        /// filter was applied.
        /// </summary>
        public virtual bool SetTsFilter(DateTime begin, DateTime end, int loadEvery, IList<TsItemSet> tsItems)
        {
            return false;
        }

		/// <summary>
		/// Gets time series service.
		/// </summary>
		/// <value>The ts service.</value>
        public IDiscreteTimeSeriesService<string, double> TsDataService { get; protected set; }

        #endregion IResultDataset Members

        /// <summary>
        /// The base implementation has no attributes and returns null for any id and name.
        /// </summary>
        public virtual object GetAttribute(string id, string attributeName)
        {
            return null;
        }

        public string Id { get; protected set; }
        
        /// <summary>
        /// Only subclasses assign this, so it stays null unless a subclass sets it.
        /// </summary>
        public Dictionary<object, object> Metadata { get; protected set; }
    }

	/// <seealso cref="LANNOLOR.ResultPresenter.ResultDataService.Interface.IResultDataset2D" />
	public abstract class ResultDataset2D : ResultDataset, IResultDataset2D
	{
		/// <summary>
		/// Gets 2D bounding box.
		/// </summary>
        public BoundingBox BoundingBox { get; protected set; }

		/// <summary>
		/// Gets CoordinateSystem
		/// </summary>
        public string CoordinateSystem { get; protected set; }
	}

    public static class Result1DEx
    {
        /// <summary>
        /// WriteLog writes the value's name as the first field of each log line.
        /// </summary>
        public enum LogType
        {
            Info,
            Skipped,
            Nonexisting
        }

        public class LogMessage
        {

            /// <summary>
            /// Defaults make a message built without an initializer log as "Info; ".
            /// </summary>
            public LogMessage()
            {
                LogType = LogType.Info;
                Message = string.Empty;
            }

            public LogType LogType { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// True when the element type's group from GetSourceType equals the given group.
        /// </summary>
        public static bool Belong2Type(this NetElementType gType, ItemTypeGroup sType)
        {
            return GetSourceType(gType).Equals(sType);
        }

        /// <summary>
        /// True for Link, Pump, Weir, Valve and Orifice, the types that GetSourceType puts in
        /// ReachItem.
        /// </summary>
        public static bool IsReach(this NetElementType geoType)
        {
            var sType = geoType.GetSourceType();

            return sType == ItemTypeGroup.ReachItem;
        }
        
        /// <summary>
        /// Node and Catchment have their own groups, and every type not listed, including None and
        /// CurbInlet, gives NONE.
        /// </summary>
        public static ItemTypeGroup GetSourceType(this NetElementType geoType)
        {
            var type = ItemTypeGroup.NONE;
            switch (geoType)
            {
                case NetElementType.Link:
                case NetElementType.Pump:
                case NetElementType.Weir:
                case NetElementType.Valve:
                case NetElementType.Orifice:
                    type = ItemTypeGroup.ReachItem;
                    break;
                case NetElementType.Node:
                    type = ItemTypeGroup.NodeItem;
                    break;
                case NetElementType.Catchment:
                    type = ItemTypeGroup.CatchmentItem;
                    break;
            }

            return type;
        }

        /// <summary>
        /// Differences are written from index 0 of each kept series of the copy, not from
        /// startIndex1. For example, with startIndex1 = 2, startIndex2 = 0 and count = 3, the
        /// results are a[2]-b[0], a[3]-b[1] and a[4]-b[2] at indices 0, 1 and 2. Values from index
        /// count onward keep res1's data. Indices startIndex1 to startIndex1+count-1 must exist in
        /// each series, or indexing throws.
        /// </summary>
        public static void CompareResults(this ResultDatasetRes1D res1, ResultDatasetRes1D res2, int startIndex1, int startIndex2, int count,
            string targetFn = null, string logFn = null,  List<TsItemSet> typeFilter = null, List<DateTime> timestepFilter = null)
        {
            if(targetFn == null)
            {
                // Without a target, the copy gets a random GUID name with the .res1d extension in
                // the temp folder.
                targetFn = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".res1d");
            }
            if (logFn == null)
            {
                // Without a log name, the log sits beside the target with a .log extension.
                // WriteLog appends, so an existing log keeps its earlier lines.
                logFn = Path.ChangeExtension(targetFn, ".log");
            }
            // File.Copy throws if targetFn already exists. Setting Normal clears a read-only flag
            // copied from the source so that the copy can be rewritten.
            File.Copy(res1.DataSource, targetFn);
            File.SetAttributes(targetFn, FileAttributes.Normal);

            if (timestepFilter != null)
            {
                // The copy's time steps are altered in place before it is opened as a dataset.
                var service = new Res1DTimeSeriesRepository(targetFn);
                service.AlterTimesteps(timestepFilter, targetFn);
            }

            var resDataset = new ResultDatasetRes1D(targetFn);
            var tsList = new List<TimeSeries<string, double>>();


            // Removing and rewriting series needs an updatable service, so any other service type
            // stops the comparison.
            var removable = resDataset.TsDataService as IUpdatableTimeSeriesService<string, double>;
            if (removable == null)
            {
                throw new InvalidOperationException();
            }
            var ids1 = new Dictionary<string, string>();
            foreach (var id in res1.TsDataService.GetIds())
            {
                
                    // The element type is the series id's Res1DNetElementType, mapped to its
                    // NetElementType; an id that doesn't parse throws and ends the whole comparison.
                    var type = Res1DTimeSeriesId.Parse(id).Type.GetNetElementType();

                // The switch uses the enum's name. Valve, Orifice and any other type reach default
                // and get no key, so their series count as nonexisting later.
                switch(type.ToString())
                {
                    case "Catchment":
                    case "Node" :
                        // Catchment and node ids are keyed by the id itself, so they only pair
                        // with an identical id in res2.
                        ids1[id] = id;
                        break;
                    case "Link":
                    case "Pump":
                    case "Weir":
                        // Reach ids are keyed by the text before the last '-' plus field 5, the
                        // chainage, so each grid point pairs with the one of the same chainage in
                        // the other file even where the part after that '-' differs. An id without
                        // '-' makes LastIndexOf return -1 and Substring throw.
                        ids1[id] = id.Substring(0, id.LastIndexOf("-", StringComparison.Ordinal)) + ";" + id.Split(';')[5];
                        break;
                    default:
                        continue;
                }
            }

            // Keys here are the paired form and values are res2's real ids, the reverse of ids1.
            // So ids2[ids1[id]] turns a res1 id into the matching res2 id.
            var ids2 = new Dictionary<string, string>();
            foreach (var id in res2.TsDataService.GetIds())
            {
                
                    var type = Res1DTimeSeriesId.Parse(id).Type.GetNetElementType();

                switch(type.ToString())
                {
                    case "Catchment":
                    case "Node" :
                        ids2[id] = id;
                        break;
                    case "Link":
                    case "Pump":
                    case "Weir":
                        var key = id.Substring(0, id.LastIndexOf("-", StringComparison.Ordinal)) + ";" + id.Split(';')[5];
                        ids2[key] = id;
                        break;
                    default:
                        continue;
                }
            }

            // Each series of the first file either ends with its values replaced by differences,
            // or is removed from the copy and logged. Series whose type is skipped above have no
            // entry in ids1, and are removed and logged as nonexisting.
            foreach (var ts in res1.TsDataService.GetAll())
            {
                // The ItemType metadata is parsed into eumItem ignoring case; a missing key or an
                // unknown name throws.
                var itemType = (eumItem)Enum.Parse(typeof(eumItem), ts.Metadata["ItemType"].ToString(), true);
                var nettype = Res1DTimeSeriesId.Parse(ts.Id).Type.GetNetElementType();
                // With a filter, a series is kept only if some item set has both its EUM item and
                // its net element type; the rest are removed from the copy and logged as Skipped.
                if (typeFilter != null && !typeFilter.Any(t => t.Q.EumQuantity.Item == itemType && t.NetType == nettype))
                {
                    removable.Remove(ts.Id);
                    WriteLog(logFn, new LogMessage{LogType = LogType.Skipped, Message = ts.Id});
                    continue;
                }
   
                if(!res1.TsDataService.Exists(ts.Id) || !ids1.ContainsKey(ts.Id) || !ids2.ContainsKey(ids1[ts.Id]) ||
                    !res2.TsDataService.Exists(ids2[ids1[ts.Id]]))
                {
                    removable.Remove(ts.Id);
                    WriteLog(logFn, new LogMessage{LogType = LogType.Nonexisting, Message = ts.Id});
                    continue;
                }

                var ts2 = res2.TsDataService.Get(ids2[ids1[ts.Id]]);

                // The series is fetched again from res1 and used as the object that receives the
                // differences.
                var tsTemp = res1.TsDataService.Get(ts.Id);
                for (var i = 0; i < count; i++)
                {
                    var v1 = ts.Data.Values[startIndex1 + i];
                    // When res2 has no value at startIndex2 + i, the slot is set to 0 and logged
                    // with the time of index i. For example, with 5 values in res2, startIndex2 =
                    // 3 and count = 4, indices 0 and 1 get differences and indices 2 and 3 get 0.
                    if (ts2.Data.Values.Count - 1 < startIndex2 + i)
                    {
                        tsTemp.Data.Values[i] = 0;
                        WriteLog(logFn, new LogMessage {LogType = LogType.Skipped, Message = string.Format("{0}; {1}", ts.Id, ts.Data.DateTimes[i].ToString("O"))});
                        continue;
                    }
                    var v2 = ts2.Data.Values[startIndex2 + i];

                    tsTemp.Data.Values[i] = v1 - v2;
                }
                tsList.Add(tsTemp);
            }
            // All differenced series are written into the copy in one update.
            removable.Update(tsList);

            // If any series is left, the first one is written to the copy once more; when every
            // series was removed, this step does nothing.
            if (resDataset.TsDataService.GetIds().Any())
            {
                removable.Update(resDataset.TsDataService.Get(resDataset.TsDataService.GetIds().ElementAt(0)));
            }
        }
      

        /// <summary>
        /// Appends "(n)" to the file name, counting from 1, until no file of that name exists in
        /// the same directory. For example, if "out\a.res1d" and "out\a(1).res1d" exist, it returns
        /// "out\a(2).res1d". An unused path is returned unchanged.
        /// </summary>
        public static string CreateUniqueFileName(string path)
        {
            var directoryName = Path.GetDirectoryName(path) ?? string.Empty;
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);

            var index = 1;
            var newPath = path;
            while(File.Exists(newPath))
            {
                // The parameter is reused to hold only the new file name, which is then joined to
                // the original directory.
                path = string.Format("{0}({1}){2}", fileNameWithoutExtension, index, extension);
                newPath = Path.Combine(directoryName, path);
                index++;
            }
            return newPath;
        }

        /// <summary>
        /// Opens and appends one line per call, "Type; message" ending in CRLF, and creates the
        /// file if it is absent.
        /// </summary>
        public static void WriteLog(string fileName, LogMessage message)
        {
            File.AppendAllText(fileName, string.Format("{0}; {1}\r\n", message.LogType, message.Message));
        }
    }
}
