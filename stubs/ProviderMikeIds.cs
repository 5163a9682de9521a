// Stand-in for the ids and step data of LANNOLOR.Services.Provider.MIKE.
// A series id is "{quantity id};{eumItem};{eumUnit};{Res1DNetElementType};{element id}[;{chainage}]",
// a time step id its first four fields, a dfs0 long id "{item number};{item name};{eumItem};{eumUnit}".
using System;
using System.Collections.Generic;
using System.Globalization;
using LANNOLOR.Generic.MikeZero;
using LANNOLOR.Mike1D.Generic;

namespace LANNOLOR.Services.Provider.MIKE
{
    public enum Res1DNetElementType
    {
        Global,
        Node,
        Link,
        Weir,
        Pump,
        Orifice,
        Valve,
        RunOffCatchment
    }

    public class Res1DTimeStepId
    {
        public Res1DTimeStepId(Res1DNetElementType type, string quantityId, eumItem item, eumUnit unit)
        {
            Type = type;
            Quantity = new Quantity(quantityId, new eumQuantity(item, unit));
        }

        public Res1DNetElementType Type { get; private set; }

        public IQuantity Quantity { get; private set; }

        public static Res1DTimeStepId Parse(string id)
        {
            var fields = id.Split(';');
            return new Res1DTimeStepId(Enum.Parse<Res1DNetElementType>(fields[3]), fields[0],
                Enum.Parse<eumItem>(fields[1]), Enum.Parse<eumUnit>(fields[2]));
        }

        public override string ToString()
        {
            return string.Join(";", Quantity.Id, Quantity.EumQuantity.Item, Quantity.EumQuantity.Unit, Type);
        }
    }

    public class Res1DTimeSeriesId
    {
        public IQuantity Quantity { get; private set; }

        public Res1DNetElementType Type { get; private set; }

        public string ObjId { get; private set; }

        public double? Chainage { get; private set; }

        public static Res1DTimeSeriesId Parse(string id)
        {
            var fields = id.Split(';');
            var stepId = Res1DTimeStepId.Parse(id);
            return new Res1DTimeSeriesId
            {
                Quantity = stepId.Quantity,
                Type = stepId.Type,
                ObjId = fields[4],
                Chainage = fields.Length > 5 ? double.Parse(fields[5], CultureInfo.InvariantCulture) : null
            };
        }
    }

    public class Res1DGisId
    {
        public enum Res1DFeatureClassType
        {
            HeaderInfo,
            Node,
            Link,
            RunoffCathment,
            Reach,
            Grid
        }

        public Res1DFeatureClassType ClassType { get; private set; }

        public static Res1DGisId Parse(string id)
        {
            return new Res1DGisId { ClassType = Enum.Parse<Res1DFeatureClassType>(id) };
        }
    }

    public class Dfs0TimeSeriesRepositoryId
    {
        public int ItemNo { get; private set; }

        public string ItemName { get; private set; }

        public eumQuantity EumQuantity { get; private set; }

        public static Dfs0TimeSeriesRepositoryId Parse(string id)
        {
            var fields = id.Split(';');
            return new Dfs0TimeSeriesRepositoryId
            {
                ItemNo = int.Parse(fields[0]),
                ItemName = fields[1],
                EumQuantity = new eumQuantity(Enum.Parse<eumItem>(fields[2]), Enum.Parse<eumUnit>(fields[3]))
            };
        }
    }

    /// <summary>
    /// The values of one time step, one a location: an element, or a grid point of it by chainage.
    /// </summary>
    public class Res1DTimeStepData
    {
        public record Location(string Id, Res1DNetElementType Type, double? Chainage);

        public IDictionary<Location, double> LocationData { get; } = new Dictionary<Location, double>();
    }
}
