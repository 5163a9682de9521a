// Stand-in for LANNOLOR.Generic.MikeZero: the EUM items and units that the data uses, and a
// quantity made of the two.
namespace LANNOLOR.Generic.MikeZero
{
    public enum eumItem
    {
        eumIWaterLevel,
        eumIDischarge,
        eumIFlowVelocity,
        eumIRainfall
    }

    public enum eumUnit
    {
        eumUmeter,
        eumUm3PerSec,
        eumUmeterPerSec,
        eumUmillimeter
    }

    public record eumQuantity(eumItem Item, eumUnit Unit);
}
