/*
 * Checks how a text model of statements becomes a node tree. Each test writes statements to a
 * temporary file through TestModel, reads them with RvtTree, and compares either a one-line
 * description of the tree or the displays of one node. ReadTree builds without a shape builder, so
 * those tests cover placement, naming and leaving elements out. The display test passes a
 * ShapeBuilder and reads one file three times with different settings.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using ZalsaNia.Cad.Interop.Revit.DB.Documents;
using ZalsaNia.Cad.Interop.Revit.XK.Teigha;
using ZalsaNia.Kernel.GR.Algorithms;
using ZalsaNia.Kernel.GR.D3;
using ZalsaNia.Kernel.GR.Displays;
using ZalsaNia.Kernel.SX.Drawing;

namespace ZalsaNia.Cad.Interop.Revit.DB.Tests
{
    public class TreeTests
    {
        private static string ReadTree(params string[] inStatements)
        {
            // The file name is random, so the root's name changes on every run.
            string path = TestModel.Write(inStatements);
            RvtStream stream;
            // Assert.Single fails unless the reader gives exactly one root node.
            RvtTree.Node root = Assert.Single(TestModel.Read(path, null, out stream));
            // Replacing the random name with "Model" lets the expected strings stay fixed.
            return TestModel.Describe(root).Replace(Path.GetFileNameWithoutExtension(path), "Model");
        }

        [Fact]
        public void AModelGivesProjectSiteStoreysAndElements()
        {
            // The topography becomes a Site node that holds the storeys. The door names no level,
            // and its extent from z 3.5 to 5.5 lies above Level 2 at z 3. The hidden wall is
            // missing from the expected tree.
            string tree = ReadTree(
                "element 1 OST_Topography", TestModel.Box(-10, -10, -1, 20, 20, 0),
                "element 2 OST_Levels", "text Text Level 1", "extent 0 0 0 10 10 0",
                "element 3 OST_Levels", "text Text Level 2", "extent 0 0 3 10 10 3",
                "element 4 OST_Walls", "int LevelStartId 2", TestModel.Named("Basic Wall", "Generic"), TestModel.Box(0, 0, 0, 5, 1, 3),
                "element 5 OST_Doors", TestModel.Named("Single-Flush"), "extent 1 0 3.5 2 1 5.5", TestModel.Box(1, 0, 3.5, 2, 1, 5.5),
                "element 6 OST_Walls", "hidden", "int LevelStartId 3", TestModel.Named("Hidden Wall"), TestModel.Box(0, 0, 3, 5, 1, 6));

            Assert.Equal("Model [Site IfcSite[Level 1 IfcBuildingStorey[Basic Wall - Generic IfcWall], Level 2 IfcBuildingStorey[Single-Flush IfcDoor]]]", tree);
        }

        [Fact]
        public void ElementsArePlacedByLevelIdReferenceOwnerOrExtent()
        {
            // The run reaches Level 2 through StairsId 4, then the stairs' BaseLevelId 2. The
            // chair reaches it through owner 7, the room with AssocLevelId 2. The column spans z 2
            // to 3 and touches Level 2 at z 3.
            string tree = ReadTree(
                "element 1 OST_Levels", "text Text Level 1", "extent 0 0 0 10 10 0",
                "element 2 OST_Levels", "text Text Level 2", "extent 0 0 3 10 10 3",
                // The level id wins over the extent.
                "element 3 OST_Walls", "int BottomId 1", TestModel.Named("ById"), "extent 1 1 4 2 2 5", TestModel.Box(1, 1, 4, 2, 2, 5),
                "element 4 OST_Stairs", "int BaseLevelId 2",
                "element 5 OST_StairsRuns", "int StairsId 4", TestModel.Named("Run"), TestModel.Box(1, 1, 3, 2, 2, 4),
                "element 6 OST_Furniture", "owner 7", TestModel.Named("Chair"), TestModel.Box(1, 1, 0, 2, 2, 1),
                "element 7 OST_Rooms", "int AssocLevelId 2",
                // Touching both bands, the column takes the higher; below all, the window the lowest.
                "element 8 OST_StructuralColumns", TestModel.Named("Column"), "extent 1 1 2 2 2 3", TestModel.Box(1, 1, 2, 2, 2, 3),
                "element 9 OST_Windows", TestModel.Named("Window"), "extent 1 1 -5 2 2 -4", TestModel.Box(1, 1, -5, 2, 2, -4),
                // Nothing names a level: the element hangs under the project.
                "element 10 OST_Furniture", TestModel.Named("Loose"), TestModel.Box(1, 1, 1, 2, 2, 2));

            // With no topography there is no Site node, so the storeys and the loose element hang
            // directly under the project.
            Assert.Equal("Model [Level 1 IfcBuildingStorey[ById IfcWall, Window IfcWindow], Level 2 IfcBuildingStorey[Run IfcStairFlight, Chair IfcFurnishingElement, Column IfcColumn], Loose IfcFurnishingElement]", tree);
        }

        [Fact]
        public void SameNamedLevelsShareOneStorey()
        {
            // Levels 1 and 2 are both named Ground and merge into one storey. East gets there
            // through id 2. West gets there through its extent at z 1 to 2, inside the 0 to 3
            // band.
            string tree = ReadTree(
                "element 1 OST_Levels", "text Text Ground", "extent 0 0 0 10 10 0",
                "element 2 OST_Levels", "text Text Ground", "extent 20 0 0 30 10 0",
                "element 3 OST_Levels", "text Text First", "extent 0 0 3 30 10 3",
                "element 4 OST_Walls", "int AssocLevelId 2", TestModel.Named("East"), TestModel.Box(20, 0, 0, 21, 1, 1),
                "element 5 OST_Walls", TestModel.Named("West"), "extent 1 1 1 2 2 2", TestModel.Box(1, 1, 1, 2, 2, 2));

            // First has no children, so its description has no brackets.
            Assert.Equal("Model [Ground IfcBuildingStorey[East IfcWall, West IfcWall], First IfcBuildingStorey]", tree);
        }

        [Fact]
        public void ElementsAreNamedOrLeftOut()
        {
            string box = TestModel.Box(0, 0, 0, 1, 1, 1);
            // Level L has no extent; references by id are enough to place elements on it.
            string tree = ReadTree(
                "element 1 OST_Levels", "text Text L",
                "element 2 OST_Walls", "int AssocLevelId 1", TestModel.Named("Family", "Type"), box,
                "element 3 OST_Walls", "int AssocLevelId 1", "text MasterSymbolId.PartitionSurrogateId.Name Type only", box,
                // Walls fall back on their type's name; doors have no fallback.
                "element 4 OST_Walls", "int AssocLevelId 1", "int WallAttrId 9", box,
                "element 5 OST_Doors", "int AssocLevelId 1", "int WallAttrId 9", box,
                "element 6 OST_Walls", "int AssocLevelId 1", "hidden", TestModel.Named("Hidden"), box,
                "element 7 OST_Walls", "int AssocLevelId 1", TestModel.Named("No geometry"),
                "element 8 OST_Rooms", "int AssocLevelId 1", TestModel.Named("Room"), box,
                "element 9 OST_WallTypes", "text SymbolInfo.Name Wall type");

            // "Wall type" is element 4 named through WallAttrId 9, and the type element itself is
            // not listed. The nameless door, the hidden wall, the wall with no geometry and the
            // room are all dropped.
            Assert.Equal("Model [L IfcBuildingStorey[Family - Type IfcWall, Type only IfcWall, Wall type IfcWall]]", tree);
        }

        [Fact]
        public void DisplaysAreMadeOnlyWithAShapeBuilder()
        {
            // The second shell's face uses vertices 8 to 10, so numbering runs on past the box's
            // eight vertices.
            string path = TestModel.Write(
                "element 1 OST_Levels", "text Text L",
                "element 2 OST_Walls", "int AssocLevelId 1", TestModel.Named("Wall"),
                TestModel.Box(0, 0, 0, 1, 1, 1, 0, "10 20 30 0.25"),
                "shell 40 50 60 0", "v 5 0 0", "v 6 0 0", "v 5 1 0", "f 8 9 10");
            RvtStream stream;
            ShapeBuilder builder = new ShapeBuilder(ZalsaNia.Kernel.SX.Version.Current);

            // The index path goes from the root to storey L to the wall.
            IList<GeneralDisplay> displays = TestModel.Read(path, builder, out stream)[0].Children[0].Children[0].Displays;
            Assert.Equal(2, displays.Count);
            // The closed box is cullable, while the lone open triangle is not.
            Assert.Equal((new Color(10, 20, 30), new Transparency(0.25), true), (displays[0].DefaultColor, displays[0].DefaultTransparency, displays[0].IsCullable));
            // The 18 edges are the box's 12 edges plus one diagonal on each of its 6 faces.
            Assert.Equal((12, 18), (displays[0].Items.OfType<FaceItem>().Count(), displays[0].Items.OfType<EdgeItem>().Count()));
            Assert.Equal((new Color(40, 50, 60), false), (displays[1].DefaultColor, displays[1].IsCullable));

            builder.MakesOneFaceItem = true;
            GeneralDisplay oneFace = TestModel.Read(path, builder, out stream)[0].Children[0].Children[0].Displays[0];
            // 36 is 12 triangles times 3 entries.
            Assert.Equal(12 * 3, Assert.IsType<FaceItem>(Assert.Single(oneFace.Items)).Triangles.Count);

            // Without a shape builder, the same node gets no displays.
            Assert.Empty(TestModel.Read(path, null, out stream)[0].Children[0].Children[0].Displays);
        }
    }
}
