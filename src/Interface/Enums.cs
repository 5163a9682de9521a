/*
 * Enumerations shared by the dataset interfaces, with one extension method that puts each element
 * type in the network group or the basin group.
 */
namespace LANNOLOR.ResultPresenter.ResultDataService.Interface
{
    public enum NetElementType
    {
        /// <summary>
        /// None is value zero, so it is the default of an unset NetElementType;
        /// TsItemSet.CreateType0D gives it to items of files without a network.
        /// </summary>
        None,
        Catchment,
        Link,
        Weir,
        Pump,
        Orifice,
        Valve,
        Node,
        CurbInlet
    }

    public enum NetElementGroup
    {
        Network,
        Basin
    }

    public enum ItemTypeGroup
    {
        NONE,
        ReachItem,
        NodeItem,
        CatchmentItem
    }

    public enum TsFileType
    {
        Dfs0,
        Res1D,
        Mike1DFileType
    }

    public enum StatisticType
    {
        None,
        Min,
        Max,
        Avg
    }

    public static class NetElementTypeEx
    {
        /// <summary>
        /// Catchments form the basin group; every other element type belongs to the network.
        /// </summary>
        public static NetElementGroup GetNetGroup(this NetElementType type)
        {
            // Only Catchment maps to Basin, so None and CurbInlet also count as Network.
            return type == NetElementType.Catchment ? NetElementGroup.Basin : NetElementGroup.Network;
        }
    }
}
