// Stand-in for LANNOLOR.Mike1D.Generic: a quantity is an id with its EUM item and unit, and two
// quantities are equal when all three agree.
using LANNOLOR.Generic.MikeZero;

namespace LANNOLOR.Mike1D.Generic
{
    public interface IQuantity
    {
        string Id { get; }

        eumQuantity EumQuantity { get; }
    }

    public record Quantity(string Id, eumQuantity EumQuantity) : IQuantity;
}
