using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Generic.MikeZero;
using LANNOLOR.Mike1D.Generic;

namespace LANNOLOR.ResultPresenter.ResultDataService.Interface
{
    /// <summary>
    /// One item of a result file: a quantity of an element type, or a numbered item of a file
    /// without a network.
    /// </summary>
    public class TsItemSet
    {
        public enum Group
        {
            Measured,
            Derived
        }

        private TsItemSet(IQuantity q, NetElementType netType, int itemNumber, Group itemGroup)
        {
            Q = q;
            NetType = netType;
            ItemNumber = itemNumber;
            ItemGroup = itemGroup;
            Dependency = new List<TsItemSet>();
        }

        public IQuantity Q { get; private set; }

        public NetElementType NetType { get; private set; }

        public int ItemNumber { get; private set; }

        public Group ItemGroup { get; private set; }

        /// <summary>
        /// The items a derived item is computed from.
        /// </summary>
        public IList<TsItemSet> Dependency { get; private set; }

        /// <summary>
        /// The item name stands as the quantity's id.
        /// </summary>
        public static TsItemSet CreateType0D(eumQuantity eumQuantity, string itemName, int itemNo)
        {
            return new TsItemSet(new Quantity(itemName, eumQuantity), NetElementType.None, itemNo, Group.Measured);
        }

        public static TsItemSet CreateType2D(NetElementType netType, IQuantity q, Group itemGroup)
        {
            return new TsItemSet(q, netType, 0, itemGroup);
        }
    }

    public static class TsItemSetEx
    {
        public static IList<TsItemSet> GetDerived(this IList<TsItemSet> tsItems, bool derived)
        {
            if (tsItems == null)
            {
                return null;
            }
            return tsItems.Where(t => (t.ItemGroup == TsItemSet.Group.Derived) == derived).ToList();
        }

        /// <summary>
        /// Quantity id to quantity; items of one quantity on several element types give one entry.
        /// </summary>
        public static IDictionary<string, IQuantity> GetDerivedQuantites(this IList<TsItemSet> tsItems)
        {
            var quantities = new Dictionary<string, IQuantity>();
            foreach (var tsItem in tsItems)
            {
                quantities[tsItem.Q.Id] = tsItem.Q;
            }
            return quantities;
        }

        /// <summary>
        /// Quantity id to EUM item, of the items that GetDerived(derived) gives.
        /// </summary>
        public static IDictionary<string, eumItem> GetInsideQuantites(this IList<TsItemSet> tsItems, bool derived)
        {
            var quantities = new Dictionary<string, eumItem>();
            foreach (var tsItem in tsItems.GetDerived(derived))
            {
                quantities[tsItem.Q.Id] = tsItem.Q.EumQuantity.Item;
            }
            return quantities;
        }
    }
}
