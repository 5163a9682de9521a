/*
 * Checks the mappings between element types, and how item sets match series ids. Feature class
 * names and res1d types map to network types and back, and network types map to item groups. The
 * part of an id before | names the file type and decides how the rest is read. Two measured item
 * sets, node water level and link discharge, serve most of the tests.
 */
using System.IO;
using System.Linq;
using LANNOLOR.Generic.MikeZero;
using LANNOLOR.Mike1D.Generic;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.Services.Provider.MIKE;
using Xunit;
using FeatureClass = LANNOLOR.Services.Provider.MIKE.Res1DGisId.Res1DFeatureClassType;

namespace LANNOLOR.ResultPresenter.ResultDataService.Tests
{
    public class TypeMappingTests
    {
        private static readonly TsItemSet NodeLevel = TsItemSet.CreateType2D(NetElementType.Node, Samples.Level, TsItemSet.Group.Measured);
        private static readonly TsItemSet LinkDischarge = TsItemSet.CreateType2D(NetElementType.Link, Samples.Discharge, TsItemSet.Group.Measured);

        [Fact]
        public void GeoTypeExMapsElementTypesBothWays()
        {
            // RunoffCathment is the enum's own spelling. Grid has no network type and maps to
            // None.
            Assert.Equal(NetElementType.Catchment, FeatureClass.RunoffCathment.Convert2NetType());
            Assert.Equal(NetElementType.None, FeatureClass.Grid.Convert2NetType());
            // Names map by exact text, spaces and case included, so lower-case weir gives None.
            Assert.Equal(NetElementType.Weir, "Overflow Weir".Convert2NetType());
            Assert.Equal(NetElementType.CurbInlet, "Curb Inlet".Convert2NetType());
            Assert.Equal(NetElementType.None, "weir".Convert2NetType());

            Assert.Equal(NetElementType.Catchment, Res1DNetElementType.RunOffCatchment.GetNetElementType());
            // A value outside the enum, 99, gives None rather than throwing.
            Assert.Equal(NetElementType.None, ((Res1DNetElementType)99).GetNetElementType());
            Assert.Equal(Res1DNetElementType.Valve, NetElementType.Valve.GetRes1DNetType());
            // Curb inlets have no res1d type, so mapping one back throws InvalidDataException.
            Assert.Throws<InvalidDataException>(() => NetElementType.CurbInlet.GetRes1DNetType());
            Assert.True(Res1DNetElementType.Global.IsGlobal());
            Assert.False(Res1DNetElementType.Node.IsGlobal());
        }

        [Fact]
        public void Result1DExGroupsElementTypes()
        {
            // Pumps, weirs and orifices belong with reaches; curb inlets fall in no group.
            Assert.Equal(ItemTypeGroup.ReachItem, NetElementType.Pump.GetSourceType());
            Assert.Equal(ItemTypeGroup.NodeItem, NetElementType.Node.GetSourceType());
            Assert.Equal(ItemTypeGroup.CatchmentItem, NetElementType.Catchment.GetSourceType());
            Assert.Equal(ItemTypeGroup.NONE, NetElementType.CurbInlet.GetSourceType());
            Assert.True(NetElementType.Orifice.IsReach());
            Assert.False(NetElementType.Node.IsReach());
            Assert.True(NetElementType.Weir.Belong2Type(ItemTypeGroup.ReachItem));
            Assert.False(NetElementType.Node.Belong2Type(ItemTypeGroup.CatchmentItem));
        }

        [Fact]
        public void MatchDependsOnTheFileType()
        {
            var rain = TsItemSet.CreateType0D(new eumQuantity(eumItem.eumIRainfall, eumUnit.eumUmillimeter), "Rain", 1);

            // A Res1D id must have the set's element type and quantity, so the reach series fails
            // the node set.
            Assert.True(NodeLevel.Match("Res1D|" + Samples.NodeSeries));
            Assert.False(NodeLevel.Match("Res1D|" + Samples.ReachSeries));
            // For Dfs0, both the item number and the EUM item must agree; either one wrong fails
            // the match.
            Assert.True(rain.Match("Dfs0|1;Rain;eumIRainfall;eumUmillimeter"));
            Assert.False(rain.Match("Dfs0|2;Rain;eumIRainfall;eumUmillimeter"));
            Assert.False(rain.Match("Dfs0|1;Rain;eumIWaterLevel;eumUmillimeter"));
            // An unknown prefix fails even when the rest of the id would match.
            Assert.False(NodeLevel.Match("Mike1DFileType|" + Samples.NodeSeries));
        }

        [Fact]
        public void GetMatchedGivesAnIdOnceForEverySetItMatches()
        {
            var derivedLevel = TsItemSet.CreateType2D(NetElementType.Node, Samples.Level, TsItemSet.Group.Derived);
            var ids = new[] { "Res1D|" + Samples.ReachSeries, "Res1D|" + Samples.NodeSeries };

            // The node series matches both sets, measured and derived alike, and comes back once
            // for each of them. The reach series matches neither.
            Assert.Equal(new[] { ids[1], ids[1] }, new[] { NodeLevel, derivedLevel }.GetMatched(ids));
        }

        [Fact]
        public void ContainsRes1DIdNeedsTheSameUnit()
        {
            Assert.True(NodeLevel.ContainsRes1DId(Samples.NodeSeries));
            // The same quantity and item with a millimetre unit is not a match.
            Assert.False(NodeLevel.ContainsRes1DId("WaterLevel;eumIWaterLevel;eumUmillimeter;Node;N1"));
        }

        [Fact]
        public void GetRes1DIdsGivesNaNForAnElementWithoutChainage()
        {
            var ids = new[] { Samples.NodeSeries, Samples.ReachSeries };

            // Only ids of the set's type are returned. A node id has no chainage part, so its
            // chainage is NaN.
            var node = Assert.Single(ProviderMikeHelper.GetRes1DIds(ids, NodeLevel));
            Assert.Equal("N1", node.ElementId.Id);
            Assert.True(double.IsNaN(node.ElementId.Chainage));
            // The reach id's last part, 50, becomes the chainage, and the set's element type is
            // carried over.
            var reach = Assert.Single(ProviderMikeHelper.GetRes1DIds(ids, LinkDischarge));
            Assert.Equal("L1-1", reach.ElementId.Id);
            Assert.Equal(50, reach.ElementId.Chainage);
            Assert.Equal(NetElementType.Link, reach.NetType);
        }

        [Fact]
        public void StepIdsMatchTheirTypeAndQuantity()
        {
            // A step id is built from the res1d type and the quantity's id, EUM item and unit, and
            // it matches only that same type and quantity.
            var stepId = ProviderMikeHelper.GetTsStepId(Res1DNetElementType.Node, "WaterLevel", eumItem.eumIWaterLevel, eumUnit.eumUmeter);

            Assert.True(ProviderMikeHelper.Match(stepId, Res1DNetElementType.Node, Samples.Level));
            Assert.False(ProviderMikeHelper.Match(stepId, Res1DNetElementType.Link, Samples.Level));
            Assert.False(ProviderMikeHelper.Match(stepId, Res1DNetElementType.Node, Samples.Discharge));
        }

        [Fact]
        public void GetMatchedIdIsNullForAnotherTypeOrQuantity()
        {
            // A type or quantity mismatch gives the shared ElementId.Null instance, which
            // Assert.Same checks by reference.
            Assert.Same(ElementId.Null, ProviderMikeHelper.GetMatchedId(Samples.ReachSeries, Res1DNetElementType.Node, Samples.Discharge));
            Assert.Same(ElementId.Null, ProviderMikeHelper.GetMatchedId(Samples.ReachSeries, Res1DNetElementType.Link, Samples.Level));
            var id = ProviderMikeHelper.GetMatchedId(Samples.ReachSeries, Res1DNetElementType.Link, Samples.Discharge);
            // A match is valid and carries the series' chainage.
            Assert.True(id.IsValid());
            Assert.Equal(50, id.Chainage);
        }
    }
}
