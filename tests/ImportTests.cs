/*
 * Tests the Revit import end to end on a small written model: a storey with a wall and a door
 * under the file's assembly. A shared helper runs an RvtImporter into a memory PDM project through
 * an IfcDocumentMaker. The tests then check the documents, folders, units and inclusions this
 * produces. They also compare the geometry made in each creation mode, and check how function
 * templates are found through a referenced IFC library project.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using ZalsaNia.Cad.Design.DB.Documents;
using ZalsaNia.Cad.Interop.Kernel.DB.Documents;
using ZalsaNia.Cad.Interop.Revit.DB.Documents;
using ZalsaNia.Cad.Interop.Revit.XK.Teigha;
using ZalsaNia.Kernel.DB.D3.Shapes;
using ZalsaNia.Kernel.DB.D3.Shapes.Polyhedrons;
using ZalsaNia.Kernel.DB.Operations;
using ZalsaNia.Kernel.G.D3.Shapes;
using ZalsaNia.Kernel.G.D3.Shapes.Polyhedrons;
using ZalsaNia.Kernel.GR.Algorithms;
using ZalsaNia.Kernel.TX.Documents;
using ZalsaNia.Kernel.TX.Pdm;
using ZalsaNia.Kernel.TX.Pdm.Elements;
using ZalsaNia.Kernel.TX.Pdm.Properties;
using ZalsaNia.Kernel.TX.Properties;
using ZalsaNia.Kernel.TX.Units;

namespace ZalsaNia.Cad.Interop.Revit.DB.Tests
{
    public class ImportTests
    {
        // A storey with a wall of two mesh shells, and a door with a mesh and a B-rep shell of two
        // squares that share an edge and a triangle apart.
        private static readonly string model = TestModel.Write(
            "unit Millimeter",
            "element 1 OST_Levels", "text Text Level 1",
            "element 2 OST_Walls", "int AssocLevelId 1", TestModel.Named("Wall"),
            TestModel.Box(0, 0, 0, 5, 1, 3, 0, "10 20 30 0"), "shell 40 50 60 0.5", "v 5 0 0", "v 6 0 0", "v 5 1 0", "f 8 9 10",
            "element 3 OST_Doors", "int AssocLevelId 1", TestModel.Named("Door"), TestModel.Box(1, 0, 0, 2, 1, 2),
            "brep 90 60 30 0",
            "plane 0 0 0 0 0 1", "loop 0 0 0 1 0 0 1 1 0 0 1 0",
            "plane 0 0 0 0 -1 0", "loop 0 0 0 1 0 0 1 0 1 0 0 1",
            "plane 5 5 5 0 0 1", "loop 5 5 5 6 5 5 6 6 5");

        /// <summary>
        /// Lets each test choose the shape builder and how the RvtImporter is built, while sharing
        /// the rest. The root passed out is the first node TestModel.Read returns, and the project
        /// is a new one in a new client, so no run sees another's documents.
        /// </summary>
        private static DocumentList Import(ShapeBuilder inShapeBuilder, Func<RvtStream, IfcDocumentMaker, DocumentList, RvtImporter> inImporter, out RvtTree.Node outRoot, out PdmProject outProject)
        {
            MemoryPdmClient client = new MemoryPdmClient();
            outProject = client.AddProject("Project");
            RvtStream stream;
            outRoot = TestModel.Read(model, inShapeBuilder, out stream)[0];
            DocumentList documents = new DocumentList();
            // The importer adds every document it makes to the list it is given, and that list is
            // what the helper returns.
            inImporter(stream, new IfcDocumentMaker(client, outProject.RootFolder), documents).Import(outRoot, null);
            return documents;
        }

        private static string Shapes(IDocument inDocument)
        {
            // Gives each shape entity as "red transparency faceCount", for example "40 0.5 1" for
            // the wall's extra shell. The shell is colour 40 50 60 with transparency 0.5 and has
            // the single face "f 8 9 10". The casts throw if the document, an entity or its
            // geometry is of another type.
            return string.Join(", ", ((DesignDocument)inDocument).ShapesFolderEntity.Entities.Cast<ShapeEntity>().Select(shape => string.Format("{0} {1} {2}", shape.ExplicitColor.R, shape.ExplicitTransparency.Value, ((Shape)shape.Geometry).Faces.Count)));
        }

        [Fact]
        public void ImportMakesAssembliesAndPartsInIfcClassFolders()
        {
            RvtTree.Node root;
            PdmProject project;

            DocumentList documents = Import(new ShapeBuilder(ZalsaNia.Kernel.SX.Version.Current), (stream, maker, list) => new RvtImporter(stream, maker, list, false), out root, out project);

            DesignDocument[] designs = documents.Cast<DesignDocument>().ToArray();
            // Documents come in the order file assembly, storey assembly, wall, door, so indexes 2
            // and 3 in the other tests are the wall and the door.
            Assert.Equal(new[] { "AssemblyDocument " + Path.GetFileNameWithoutExtension(model), "AssemblyDocument Level 1", "PartDocument Wall", "PartDocument Door" }, designs.Select(document => document.GetType().Name + " " + document.Name.NotLocalizedString));
            // Only the top assembly lies in the root folder; the others go into one subfolder per
            // IFC class, named as in the next check.
            Assert.Same(designs[0], Assert.Single(project.RootFolder.Items).Document);
            Assert.Equal("IfcBuildingStorey: Level 1, IfcWall: Wall, IfcDoor: Door", string.Join(", ", project.RootFolder.Folders.Select(folder => folder.Name + ": " + string.Join("/", folder.Items.Select(item => item.Document.Name.NotLocalizedString)))));
            // Every document takes the model's "unit Millimeter" line as its length unit.
            Assert.All(designs, document => Assert.Equal("Millimeter", document.UnitsOptionSet.GetUnitFormat(UnitType.Length).UnitId));
            Assert.All(designs, document => Assert.Same(document.ModelingStageOperation, document.WorkingStageOperation));
            // Both the wall and the door name AssocLevelId 1, so the storey includes both of them
            // and the file assembly includes only the storey.
            Assert.Equal(new[] { designs[1] }, designs[0].Inclusions);
            Assert.Equal(new[] { designs[2], designs[3] }, designs[1].Inclusions);

            // The Polyhedron path: a polyhedron entity per display of the node, in one creation.
            RvtTree.Node wall = root.Children[0].Children[0];
            PolyhedronEntity[] polyhedrons = PolyhedronsFolderEntity.GetOrCreateFolder(designs[2]).Entities.Cast<PolyhedronEntity>().ToArray();
            Assert.Equal(wall.Displays.Select(display => (display.DefaultColor, display.Items.Count)), polyhedrons.Select(entity => ((Polyhedron)entity.Geometry).Display).Select(display => (display.DefaultColor, display.Items.Count)));
            Assert.Equal(polyhedrons, designs[2].RepresentationsFolderEntity.Representations.Single().Constituents);
            Assert.Equal(polyhedrons, Assert.IsType<EntitiesCreation>(Assert.Single(designs[2].Operations)).ChildEntities);
        }

        [Fact]
        public void GeometryFollowsTheCreationMode()
        {
            RvtTree.Node root;
            PdmProject project;

            // FacetedShape: a shape entity per mesh shell, with its colour.
            DocumentList faceted = Import(null, (stream, maker, list) => new RvtImporter(stream, maker, list, false, true, 1.0E-5, true, 0.26, true), out root, out project);
            // Each wall shell becomes a shape entity with its own colour and transparency: the box
            // as "10 0 12" and the extra triangle as "40 0.5 1".
            Assert.Equal("10 0 12, 40 0.5 1", Shapes(faceted[2]));
            Assert.Equal("200 0 12", Shapes(faceted[3]));

            // Exact shapes: the door's sheets sewn, the apart one a body of its own; the wall has no
            // B-rep and takes the faceted path.
            DocumentList exact = Import(null, (stream, maker, list) => new RvtImporter(stream, maker, list, true, true, 1.0E-5, true, 0.26, true), out root, out project);
            Assert.Equal("90 0 2, 90 0 1", Shapes(exact[3]));
            Assert.Equal("10 0 12, 40 0.5 1", Shapes(exact[2]));
        }

        [Fact]
        public void FunctionTemplatesComeFromTheReferencedIfcLibrary()
        {
            MemoryPdmClient client = new MemoryPdmClient();
            PdmProject project = client.AddProject("Project");
            PdmProject schemas = client.AddProject("Schemas");
            PdmProject functions = client.AddProject("Functions");
            // Marks the project as the IFC schemas library by its manufacturer part number, and
            // tags a part in another project as the template for IfcWall.
            schemas.Properties[UniversalPropertyDefinitions.ManufacturerPartNumber.Id] = new TextProperty("Ifc Shared Schemas");
            PdmDocumentItem item = (PdmDocumentItem)ImporterTools.CreatePartDocument(functions.RootFolder);
            item.Properties[UniversalPropertyDefinitions.ManufacturerPartNumber.Id] = new TextProperty("IFC.IfcWall");

            // Without a reference to the library, no function.
            Assert.Empty(new IfcDocumentMaker(client, project.RootFolder).NewPartDocument("IfcWall").ProvidedFunctionsFolderEntity.Entities);

            // Only the schemas project is referenced by the test, yet the expected referenced
            // projects also include the functions project that holds the template.
            project.AddProjectReference(schemas);
            IfcDocumentMaker maker = new IfcDocumentMaker(client, project.RootFolder);
            PartDocument wall = maker.NewPartDocument("IfcWall");
            Assert.Same(item.Document.ProvidedFunctionsFolderEntity, Assert.Single(wall.ProvidedFunctionsFolderEntity.Entities));
            Assert.Equal(new[] { schemas, functions }, project.GetReferencedProjects());

            // One subfolder and one search a class: the second wall keeps what the first search found.
            item.Properties.Clear();
            Assert.Single(maker.NewPartDocument("IfcWall").ProvidedFunctionsFolderEntity.Entities);
            // Three walls were made in all, one by the first maker and two by the second, and the
            // test expects two subfolders of one and two items.
            Assert.Equal(new[] { 1, 2 }, project.RootFolder.Folders.Select(folder => folder.Items.Count));
        }
    }
}
