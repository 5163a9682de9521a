using System;
using LANNOLOR.Mike1D.Generic;

namespace LANNOLOR.ResultPresenter.ResultDataService.Interface
{
    /// <summary>
    /// An element of the network, or one of its grid points by chainage; NaN stands for no chainage.
    /// </summary>
    public class ElementId
    {
        public static readonly ElementId Null = new ElementId(null, double.NaN);

        public ElementId(string id, double chainage)
        {
            Id = id;
            Chainage = chainage;
        }

        public string Id { get; private set; }

        public double Chainage { get; private set; }

        public bool IsValid()
        {
            return Id != null;
        }
    }

    /// <summary>
    /// A ts data id is "{TsFileType}|{repository id}". A feature id is "{NetElementType};{element id}",
    /// followed by ";{grid index}" for one of the element's grid points.
    /// </summary>
    public class TsDataId
    {
        public TsDataId(string repositoryId, ElementId elementId, IQuantity quantity, NetElementType netType)
        {
            RepositoryId = repositoryId;
            ElementId = elementId;
            Quantity = quantity;
            NetType = netType;
        }

        public string RepositoryId { get; private set; }

        public ElementId ElementId { get; private set; }

        public IQuantity Quantity { get; private set; }

        public NetElementType NetType { get; private set; }

        public static string GetRepositoryId(string tsDataId)
        {
            return tsDataId.Substring(tsDataId.IndexOf('|') + 1);
        }

        public static TsFileType GetFileType(string tsDataId)
        {
            return (TsFileType)Enum.Parse(typeof(TsFileType), tsDataId.Split('|')[0]);
        }

        public static string ParseEidFromFId(string fid)
        {
            return fid.Split(';')[1];
        }

        public static int ParseGridIndexFromEId(string fid)
        {
            var fields = fid.Split(';');
            return fields.Length > 2 ? int.Parse(fields[2]) : -1;
        }

        public static NetElementType ParseNetTypeFromFId(string fid)
        {
            return (NetElementType)Enum.Parse(typeof(NetElementType), fid.Split(';')[0]);
        }
    }
}
