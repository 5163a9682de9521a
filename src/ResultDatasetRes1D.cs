/*
 * Wraps one 1D result data source in three services (time series, GIS features and time steps)
 * whose repositories share one cache dictionary keyed by data source. SetTsFilter rebuilds the
 * time-series and time-step repositories, encoding derived quantities, period, interval and
 * quantity filters into the time-series source string. Feature attributes are built lazily from
 * the GIS collections, grouped by net element type, and header metadata is cached from the
 * "HeaderInfo" collection. Min, max and average statistics come either from repository-wide
 * statistics or from the series of given feature ids, and are kept in a list looked up by net
 * type, quantity and statistic type. Time axes are taken from the shared cache, then a kept live
 * axis, then the first series, and last from the header.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LANNOLOR.Generic.MikeZero;
using LANNOLOR.Mike1D.Generic;
using LANNOLOR.Mike1D.ResultDataAccess;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.Services.GIS;
using LANNOLOR.Services.Provider.MIKE;
using LANNOLOR.Services.TimeSeries;
using LANNOLOR.Services.TimeSteps;

namespace LANNOLOR.ResultPresenter.ResultDataService
{
	public class ResultDatasetRes1D : ResultDataset2D, IResultDatasetVector
	{
		/// <summary>
		/// True when the last SetTsFilter applied a filter, so a later unfiltered call still
		/// rebuilds the repositories once to drop it.
		/// </summary>
		private bool _hasFilter;
		/// <summary>
		/// Axis taken from a loaded series; null means it is rebuilt on the next GetDateTimes or
		/// statistic run.
		/// </summary>
		private IList<DateTime> _liveTimeAxes;
		/// <summary>
		/// Header-derived axis, built once; only its first and last entries hold real times.
		/// </summary>
		private IList<DateTime> _dateTimeListRaw;

		private readonly TimeStepDataPackageList _tsStepDataCache;
		/// <summary>
		/// Handed to every repository created here; GetDateTimes reads the entry under DataSource
		/// and SetTsFilter removes it.
		/// </summary>
		private readonly Dictionary<string, ResultData> _externalCache;
		private readonly List<StatisticData> _statisticDataCache;

		protected Res1DTimeStepServer StepRepository;
		protected Res1DTimeSeriesRepository TSRepository;

		public IGisService<string> GisDataService { get; protected set; }
		public ITimeStepService<string, TimeStep<string, Res1DTimeStepData>> StepDataService { get; protected set; }

		public ResultDatasetRes1D(string dataSource)
			: base()
		{
			this.DataSource = dataSource;
			this.Id = dataSource;
			this.ResultType = TsFileType.Mike1DFileType;
			this._tsStepDataCache = new TimeStepDataPackageList();
			this._statisticDataCache = new List<StatisticData>();
			_externalCache = new Dictionary<string, ResultData>();

			var tsRepository = new Res1DTimeSeriesRepository(dataSource, _externalCache);
			TsDataService = new UpdatableTimeSeriesService<string, double>(tsRepository);

			// The GIS repository keeps this derived source string for the object's lifetime;
			// SetTsFilter does not replace it.
			var gisRepository = new Res1DGisRepository(dataSource + ";-derived");
			GisDataService = new GisService<string>(gisRepository);

			var stepRepository = new Res1DTimeStepServer(dataSource, _externalCache);
			StepDataService = new TimeStepService<string, TimeStep<string, Res1DTimeStepData>>(stepRepository);

			this.TSRepository = tsRepository;
			this.StepRepository = stepRepository;

			// Both attribute maps start empty and are filled on the first GetAttribute call.
			_attributesDictionary = new Dictionary<NetElementType, IDictionary<string, IDictionary<string, object>>>();
			_attributesGridDictionary = new Dictionary<NetElementType, IDictionary<string, IList<IDictionary<string, object>>>>();
		}

		/// <summary>
		/// Returns false, changing nothing, only when neither this call nor the previous one has a
		/// filter. Example: source "a.res1d", derived key X, loadEvery 2, a period and one inside
		/// quantity give "a.res1d;-derived:X;-filter:P(begin,end)*I(2)*Q(value,key)".
		/// </summary>
		public override bool SetTsFilter(DateTime begin, DateTime end, int loadEvery, IList<TsItemSet> tsItems)
		{
			bool hasFilter = loadEvery > 0 || tsItems != null && tsItems.Count > 0;
			if (!hasFilter && !_hasFilter)
			{
				return false;
			}

			// Dropping the entry cached under the plain source keeps GetDateTimes from returning
			// the axis of the unfiltered data.
			_externalCache.Remove(DataSource);
			var dataSource = DataSource;

			IList<TsItemSet> derivedItems, insideItems;
			if (hasFilter)
			{
				derivedItems = tsItems.GetDerived(true);
				if (derivedItems != null && derivedItems.Count > 0)
				{
					dataSource = String.Format("{0};-derived:", dataSource);
					dataSource = derivedItems.GetDerivedQuantites().Aggregate(dataSource,
						(current, item) => String.Format("{0}{1},", current, item.Key));
				}
				dataSource = dataSource.TrimEnd(',');

				dataSource = String.Format("{0};-filter:", dataSource);
				if (loadEvery > 0 && end >= begin)
				{
					// The period part is added only for a non-default begin, and its times are
					// formatted with invariant culture.
					if (begin != default(DateTime))
						dataSource = String.Format(CultureInfo.InvariantCulture, "{0}P({1},{2})*", dataSource, begin, end);
				}
				if (loadEvery > 1)
				{
					dataSource = String.Format("{0}I({1})*", dataSource, loadEvery);
				}
				insideItems = tsItems.GetDerived(false);
				if (insideItems != null && insideItems.Count > 0)
				{
					dataSource = insideItems.GetInsideQuantites(false).Aggregate(dataSource,
						(current, item) => String.Format("{0}Q({1},{2})*", current, item.Value, item.Key));
				}

				// With no parts added the string ends in ";-filter:".
				dataSource = dataSource.TrimEnd('*');
			}
			var tsRepository = new Res1DTimeSeriesRepository(dataSource, _externalCache);
			TsDataService = new UpdatableTimeSeriesService<string, double>(tsRepository);
			TSRepository = tsRepository;
			// The step server is built on the plain DataSource, not on the filtered string.
			var stepRepository = new Res1DTimeStepServer(DataSource, _externalCache);
			StepDataService = new TimeStepService<string, TimeStep<string, Res1DTimeStepData>>(stepRepository);
			StepRepository = stepRepository;
			_liveTimeAxes = null;// reset to null for updating
			_hasFilter = hasFilter;
			return true;
		}

		/// <summary>
		/// Groups GIS collections by net element type into two-entry lists: index 0 holds element
		/// features, index 1 grid-point features. A collection whose class type maps to a net type
		/// is stored whole beside an empty grid collection. Otherwise each feature is placed by its
		/// "ReachType" attribute, into index 1 when the collection's class type is Grid.
		/// </summary>
		public IDictionary<NetElementType, IList<FeatureCollection<string>>> GetNetFeatures()
		{
			var geoEditedNetTypeDictionary = new Dictionary<NetElementType, IList<FeatureCollection<string>>>();
			var featureCollections = GisDataService.GetAll();
			foreach (var featureCollection in featureCollections)
			{
				var classType = Res1DGisId.Parse(featureCollection.Id).ClassType;
				var type = classType.Convert2NetType();
				if (type != NetElementType.None)
				{
					// Dictionary.Add throws if two collections map to the same net type.
					geoEditedNetTypeDictionary.Add(type, new List<FeatureCollection<string>> { featureCollection, new FeatureCollection<string>(featureCollection.Id, featureCollection.Name) });
				}
				else
				{
					foreach (var feature in featureCollection.Features)
					{
						var reachType = feature.AttributeValues["ReachType"].ToString();
						var netType = reachType.Convert2NetType();
						if (netType != NetElementType.None)
						{
							if (!geoEditedNetTypeDictionary.ContainsKey(netType))
							{
								geoEditedNetTypeDictionary.Add(netType, new List<FeatureCollection<string>>{
								new FeatureCollection<string>(featureCollection.Id, featureCollection.Name), 
								new FeatureCollection<string>(featureCollection.Id, featureCollection.Name)});
							}
							var index = classType == Res1DGisId.Res1DFeatureClassType.Grid ? 1 : 0;
							geoEditedNetTypeDictionary[netType][index].Features.Add(feature);
						}
					}
				}
			}

			return geoEditedNetTypeDictionary;
		}

		/// <summary>
		/// The fid yields element id, grid index and net type; a negative grid index selects the
		/// element-level map, otherwise the per-grid-point list. Null is returned when the
		/// attribute is not found.
		/// </summary>
		public override object GetAttribute(string fid, string attributeName)
		{
			// Count counts net types, so any one filled type marks both maps as built.
			if (_attributesDictionary.Count == 0)
				InitialAttributesDictionary();

			var eId = TsDataId.ParseEidFromFId(fid);
			var gridId = TsDataId.ParseGridIndexFromEId(fid);
			var netType = TsDataId.ParseNetTypeFromFId(fid);

			if (gridId < 0)
			{
				if (_attributesDictionary.ContainsKey(netType) && _attributesDictionary[netType].ContainsKey(eId))
				{
					var attributes = _attributesDictionary[netType][eId];
					if (attributes.ContainsKey(attributeName))
						return attributes[attributeName];
				}
			}
			else
			{
				var attributes = _attributesGridDictionary[netType][eId];
				// The grid index must be below the element's list count, else null is returned.
				if (attributes.Count > gridId && attributes[gridId].ContainsKey(attributeName))
					return attributes[gridId][attributeName];
			}

			return null;
		}

		private readonly IDictionary<NetElementType, IDictionary<string, IDictionary<string, object>>> _attributesDictionary;
		private readonly IDictionary<NetElementType, IDictionary<string, IList<IDictionary<string, object>>>> _attributesGridDictionary;

		/// <summary>
		/// Fills both attribute maps from GetNetFeatures; element entries are keyed by their "ID"
		/// attribute, and Add throws on a repeated id.
		/// </summary>
		private void InitialAttributesDictionary()
		{
			var netFeatures = GetNetFeatures();
			foreach (var pair in netFeatures)
			{
				_attributesDictionary.Add(pair.Key, new Dictionary<string, IDictionary<string, object>>());
				_attributesGridDictionary.Add(pair.Key, new Dictionary<string, IList<IDictionary<string, object>>>());
				foreach (var feature in pair.Value[0].Features)
				{
					_attributesDictionary[pair.Key].Add(feature.AttributeValues["ID"] as string, feature.AttributeValues);
				}
				if (pair.Key.GetNetGroup() == NetElementGroup.Basin)
				{	// Adjust the ChainageName
					foreach (var pair2 in _attributesDictionary[pair.Key])
					{
						if (pair2.Value.ContainsKey("Name"))
						{
							var name = AdjustElementName(pair2.Value["Name"] as string);
							// Removing and re-adding the key replaces the name inside the stored
							// attribute dictionary itself.
							pair2.Value.Remove("Name");
							pair2.Value.Add("Name", name);
						}
					}
				}

				var attributes = new List<IDictionary<string, object>>();
				// Grid features must arrive grouped by element with GridIndex 0 first: indexes
				// 0,1,2,0,1 make two elements with 3 and 2 entries, so list position equals
				// GridIndex. Features before the first 0 go into a list stored nowhere.
				foreach (var feature in pair.Value[1].Features)
				{
					var gridIndex = (int)feature.AttributeValues["GridIndex"];
					if (gridIndex == 0)
					{
						attributes = new List<IDictionary<string, object>>();
						var eId = feature.AttributeValues["ID"] as string;
						_attributesGridDictionary[pair.Key].Add(eId, attributes);
					}
					attributes.Add(feature.AttributeValues);
				}
			}
		}

		/// <summary>
		/// For .res1d sources, returns the text after the first ':' ("Catchment:C1" gives "C1"; no
		/// ':' keeps the whole name). For .prf sources, returns the text before a '_' found after
		/// the first character ("B1_Interpolated_Gridpoints" gives "B1").
		/// </summary>
		private string AdjustElementName(string name)
		{
			if (DataSource.EndsWith(".res1d", true, CultureInfo.InvariantCulture))
			{
				return name.Substring(name.IndexOf(':') + 1);
			}
			// NOTICE 'xxx_Interpolated_Gridpoints'
			if (DataSource.EndsWith(".prf", true, CultureInfo.InvariantCulture) && name.IndexOf('_') > 0)
			{
				return name.Substring(0, name.IndexOf('_'));
			}
			return name;
		}

		/// <summary>
		/// Only the keys of dTimes select steps; the step cache is reloaded, one step per time at
		/// the same index, only when SetIfDifferent reports a change in times, quantity or net
		/// type. GetStepValue then reads the value for fid and chainages.
		/// </summary>
		public double? GetStepData(IDictionary<DateTime, double> dTimes, NetElementType nType, Mike1D.Generic.IQuantity q, string fid,
			IList<double> chainages = null)
		{
			var dateTimes = dTimes.Keys.ToList();
			if (_tsStepDataCache.SetIfDifferent(dateTimes, q, nType))
			{
				var id = ProviderMikeHelper.GetTsStepId(nType.GetRes1DNetType(),
					q.Id, q.EumQuantity.Item, q.EumQuantity.Unit);
				for (var i = 0; i < dateTimes.Count; i++)
				{
					var datetime = dateTimes[i];
					_tsStepDataCache[i].TSStepData = StepDataService.Get(id, datetime);
				}
			}
			return _tsStepDataCache.GetStepValue(dTimes, fid, chainages);
		}

		/// <summary>
		/// Returns null for StatisticType.None. Both compute paths store Min, Max and Avg entries
		/// in the cache, and the requested type is read back from it.
		/// </summary>
		public StatisticData GetTimeSeriesStatistic(IList<string> fIds, ReachGridsMap chainagesMap, NetElementType nType, Mike1D.Generic.IQuantity q, StatisticType sType = StatisticType.None, StatisticData.DataItem dItems = StatisticData.DataItem.GlobalValue)
		{
			if (sType == StatisticType.None)
				return null;

			var withoutFeatureIds = fIds == null || fIds.Count < 1;
			var statisticData = _getStatisticData(nType, q, sType);
			// A cached entry is reused only without feature ids and when it already holds every
			// requested data item; otherwise the items are computed and the cache is read again.
			if (statisticData != null && withoutFeatureIds && (statisticData.DataItems & dItems) == dItems)
				return statisticData;

			if (withoutFeatureIds)
				_CreateStatisticValue(nType, q, dItems);// Time Series Statistic
			else
				_CalculateBasicStatistic(fIds, chainagesMap, nType, q); // Temporal/Spatial Statistic

			return _getStatisticData(nType, q, sType);
		}

		/// <summary>
		/// Makes sure Min, Max and Avg entries exist and adds only the data items still missing.
		/// The Min entry's flags decide for all three, as all are flagged together.
		/// </summary>
		protected void _CreateStatisticValue(NetElementType nType, Mike1D.Generic.IQuantity q, StatisticData.DataItem dItems)
		{
			// Entries computed for feature ids carry no data items; they are dropped, not filled.
			_statisticDataCache.RemoveAll(sData => sData.NetType == nType && sData.Q.Equals(q) && sData.DataItems == 0);
			var sDataMin = _getStatisticData(nType, q, StatisticType.Min);
			var sDataMax = _getStatisticData(nType, q, StatisticType.Max);
			var sDataAvg = _getStatisticData(nType, q, StatisticType.Avg);
			if (sDataMin == null)
			{
				sDataMin = new StatisticData(nType, q, StatisticType.Min);
				_statisticDataCache.Add(sDataMin);
			}
			if (sDataMax == null)
			{
				sDataMax = new StatisticData(nType, q, StatisticType.Max);
				_statisticDataCache.Add(sDataMax);
			}
			if (sDataAvg == null)
			{
				sDataAvg = new StatisticData(nType, q, StatisticType.Avg);
				_statisticDataCache.Add(sDataAvg);
			}

			// dtCount is the current axis length; with zero steps the averages become infinite or
			// NaN by double division.
			var dtCount = GetDateTimes().Count;
			if ((sDataMin.DataItems & StatisticData.DataItem.SpatialDistribution) !=
				  StatisticData.DataItem.SpatialDistribution &&
				 (dItems & StatisticData.DataItem.SpatialDistribution) ==
				  StatisticData.DataItem.SpatialDistribution)
			{
				var pairs = TSRepository.ResultDataStatistics;
				foreach (var pair in pairs)
				{
					var elementId = ProviderMikeHelper.GetMatchedId(pair.Key, nType.GetRes1DNetType(), q);
					if (elementId.IsValid())
					{
						var dataMinEntry = sDataMin.IndividualGridValue;
						if (!dataMinEntry.ContainsKey(elementId.Id))
							dataMinEntry.Add(elementId.Id, new Dictionary<double, double>());
						// Add throws if the same chainage appears twice for one element.
						dataMinEntry[elementId.Id].Add(elementId.Chainage, pair.Value.Min);

						var dataMaxEntry = sDataMax.IndividualGridValue;
						if (!dataMaxEntry.ContainsKey(elementId.Id))
							dataMaxEntry.Add(elementId.Id, new Dictionary<double, double>());
						dataMaxEntry[elementId.Id].Add(elementId.Chainage, pair.Value.Max);

						var dataAvgEntry = sDataAvg.IndividualGridValue;
						if (!dataAvgEntry.ContainsKey(elementId.Id))
							dataAvgEntry.Add(elementId.Id, new Dictionary<double, double>());
						// Average per grid point is sum over time steps divided by step count: a
						// sum of 30 over 10 steps gives 3.
						dataAvgEntry[elementId.Id].Add(elementId.Chainage, pair.Value.Sum / dtCount);
					}
				}

				sDataMin.DataItems |= StatisticData.DataItem.SpatialDistribution;
				sDataMax.DataItems |= StatisticData.DataItem.SpatialDistribution;
				sDataAvg.DataItems |= StatisticData.DataItem.SpatialDistribution;
			}

			// The Avg entry's global value is the mean of the per-series averages, as with feature
			// ids.
			if ((sDataMin.DataItems & StatisticData.DataItem.GlobalValue) !=
					  StatisticData.DataItem.GlobalValue &&
					 (dItems & StatisticData.DataItem.GlobalValue) ==
					  StatisticData.DataItem.GlobalValue)
			{
				var pairs = StepRepository.ResultDataStatistics;
				// First throws if no step statistic matches the net type and quantity, and Average
				// throws on an empty match.
				var pair = pairs.First((g) => ProviderMikeHelper.Match(g.Key, nType.GetRes1DNetType(), q)).Value;
				sDataMin.GlobalValue = pair.Min;
				sDataMax.GlobalValue = pair.Max;
				sDataAvg.GlobalValue = TSRepository.ResultDataStatistics
					.Where(p => ProviderMikeHelper.GetMatchedId(p.Key, nType.GetRes1DNetType(), q).IsValid())
					.Average(p => p.Value.Sum / dtCount);
				sDataMin.DataItems |= StatisticData.DataItem.GlobalValue;
				sDataMax.DataItems |= StatisticData.DataItem.GlobalValue;
				sDataAvg.DataItems |= StatisticData.DataItem.GlobalValue;
			}
		}

		/// <summary>
		/// Returns the first cached entry for the quantity, net type and statistic type, or null.
		/// </summary>
		protected StatisticData _getStatisticData(NetElementType netType, Mike1D.Generic.IQuantity q,
			StatisticType statType)
		{
			return _statisticDataCache.FirstOrDefault(sData => sData.Q.Equals(q) && sData.NetType == netType && sData.StatType == statType);
		}
		
		/// <summary>
		/// For each feature id, builds series ids "quantity;item;unit;netType;fid", plus
		/// ";chainage" for each chainage the map gives, and skips series that are not found. Global
		/// min and max span all series; the average is the sum of series averages over the count of
		/// series found, so averages 2 and 4 give 3. With no series, min stays MaxValue, max
		/// MinValue and the average is 0/0, NaN.
		/// </summary>
		protected void _CalculateBasicStatistic(IList<string> fIds, ReachGridsMap chainagesMap, NetElementType nType, Mike1D.Generic.IQuantity q)
		{
			var minData = new StatisticData(nType, q, StatisticType.Min);
			var maxData = new StatisticData(nType, q, StatisticType.Max);
			var avgData = new StatisticData(nType, q, StatisticType.Avg);

			var tsService = TsDataService;
			var min = double.MaxValue;
			var max = double.MinValue;
			var avg = 0.0;
			var avgCount = 0;
			foreach (var fId in fIds)
			{
				var elementChainages = chainagesMap != null ? chainagesMap.GetChainages(fId, q) : null;
				var feature = string.Format("{0};{1};{2};{3};{4}",
					q.Id, q.EumQuantity.Item, q.EumQuantity.Unit, nType.GetRes1DNetType(), fId);
				var equipments = new List<string> { feature };
				if (elementChainages != null)
				{
					equipments.Clear();
					equipments.AddRange(elementChainages.Select(chainage => String.Format("{0};{1}", feature,
						chainage.ToString(CultureInfo.InvariantCulture))));
				}
				var timeseries = equipments.Select(tsService.Get);

				var elementMin = double.MaxValue;
				var elementMax = double.MinValue;
				var elementAvgSum = 0.0;
				var elementCount = 0;

				var gridEntryMin = new Dictionary<double, double>();
				// Add throws if a feature id occurs twice in fIds.
				minData.IndividualGridValue.Add(fId, gridEntryMin);
				var gridEntryMax = new Dictionary<double, double>();
				maxData.IndividualGridValue.Add(fId, gridEntryMax);
				var gridEntryAvg = new Dictionary<double, double>();
				avgData.IndividualGridValue.Add(fId, gridEntryAvg);
				foreach (var ts in timeseries.Where(ts => ts != null))
				{
					elementCount++;
					// The first loaded series sets the live axis when none is kept.
					if (_liveTimeAxes == null)
						_liveTimeAxes = new List<DateTime>(ts.Data.DateTimes);
					var value = ts.Data.Minimum();
					// A comparison with a null value is false, so the null check after it changes
					// no result.
					if (value < elementMin && value != null) elementMin = (double)value;
					// Chainage is the one whose series id this series has, so a null series before it
					// shifts nothing. Without chainages the key is NaN, so at most one entry per
					// element fits.
					var chainage = elementChainages != null ? elementChainages[equipments.IndexOf(ts.Id)] : double.NaN;
					if (value != null) gridEntryMin.Add(chainage, (double)value);
					value = ts.Data.Maximum();
					if (value > elementMax && value != null) elementMax = (double)value;
					if (value != null) gridEntryMax.Add(chainage, (double)value);
					value = ts.Data.Average();
					if (value != null) elementAvgSum += (double)value;
					if (value != null) gridEntryAvg.Add(chainage, (double)value);
				}
				// Counts every series found, including those whose Average is null.
				avgCount += elementCount;
				if (max < elementMax)
					max = elementMax;
				if (min > elementMin)
					min = elementMin;
				avg += elementAvgSum;
			}
			minData.GlobalValue = min;
			maxData.GlobalValue = max;
			avgData.GlobalValue = avg / avgCount;

			// Earlier entries for the same type and quantity are replaced, so _getStatisticData
			// returns these results and not those of other feature ids.
			_statisticDataCache.RemoveAll(sData => sData.NetType == nType && sData.Q.Equals(q));
			_statisticDataCache.Add(minData);
			_statisticDataCache.Add(maxData);
			_statisticDataCache.Add(avgData);
		}

		#region Header attributes

		private FeatureCollection<string> _header;

		/// <summary>
		/// Unboxing needs the stored "DeleteValue" to be a boxed float; any other type throws
		/// InvalidCastException.
		/// </summary>
		public override float GetDeleteValue()
		{
			var header = GetHeaderInfo();
			var attributes = header.Metadata;
			return (float)attributes["DeleteValue"];
		}

		/// <summary>
		/// The header is loaded once and reused unless forceGetNew is set.
		/// </summary>
		private FeatureCollection<string> GetHeaderInfo(bool forceGetNew = false)
		{
			if (forceGetNew || _header == null)
			{
				_header = GisDataService.Get("HeaderInfo");
			}
			return _header;
		}

		/// <summary>
		/// Builds one item per quantity of each header feature. A derived quantity links to items
		/// of the same net type already built for its source quantities, so sources listed later
		/// are not linked. Without "IsDerived" every entry is null and all items are measured.
		/// </summary>
		public override IList<TsItemSet> GetTsItemSet()
		{
			var tsItems = new List<TsItemSet>();

			var header = GetHeaderInfo();// Store the header
			foreach (var feature in header.Features)
			{
				var resultAttributes = feature.AttributeValues;
				var elementType = (Res1DNetElementType)resultAttributes["ElementType"];
				var quantities = (IQuantity[])resultAttributes["Quantities"];
				var isDerived = resultAttributes.ContainsKey("IsDerived")
					? (IList<IList<IQuantity>>)(resultAttributes["IsDerived"])
					: new IList<IQuantity>[quantities.Length];

				for (var i = 0; i < quantities.Length; i++)
				{
					var sourceQuantities = isDerived[i];
					var isDerivedQuantity = sourceQuantities != null && sourceQuantities.Count > 0;
					var nType = elementType.GetNetElementType();
					var item = TsItemSet.CreateType2D(nType, quantities[i],
													   isDerivedQuantity
														   ? TsItemSet.Group.Derived
														   : TsItemSet.Group.Measured);

					if (isDerivedQuantity)
					{
						foreach (var tsItemSet in sourceQuantities.Select(
							q => tsItems.FirstOrDefault(it => it.Q.Equals(q) && it.NetType == nType))
							.Where(tsItemSet => tsItemSet != null))
						{
							item.Dependency.Add(tsItemSet);
						}
					}

					tsItems.Add(item);
				}
			}

			return tsItems;
		}

		/// <summary>
		/// Sizes the array by "NumOfTimeSteps" and sets only the first and last entries; the rest
		/// stay default(DateTime). One step leaves EndTime in the only slot, and zero steps throw
		/// on index 0.
		/// </summary>
		public IList<DateTime> GetDateTimesFromHeader()
		{
			if (_dateTimeListRaw != null)
				return _dateTimeListRaw;
			var header = GetHeaderInfo().Metadata;

			var dtList = new DateTime[(int)header["NumOfTimeSteps"]];
			dtList[0] = (DateTime)header["StartTime"];
			dtList[dtList.Length - 1] = (DateTime)header["EndTime"];
			return _dateTimeListRaw = dtList;
		}

		#endregion Header attributes

		public override IList<DateTime> GetDateTimes(bool enforceComplete = false)
		{
			// ToArray returns a new array on each call.
			if (_externalCache.ContainsKey(DataSource))
				return _externalCache[DataSource].TimesList.ToArray();

			if (_liveTimeAxes != null)
				return _liveTimeAxes;

			// Reading the first series keeps its axis in _liveTimeAxes, so later calls skip
			// loading until SetTsFilter clears it.
			var firstId = TsDataService.GetIds().FirstOrDefault();
			if (!string.IsNullOrEmpty(firstId))
			{
				var ts = TsDataService.Get(firstId);
				_liveTimeAxes = new List<DateTime>(ts.Data.DateTimes);
				return _liveTimeAxes;
			}

			return GetDateTimesFromHeader();
		}
	}
}
