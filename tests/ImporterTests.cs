/*
 * Tests the host-facing RevitDocumentImporter. It checks its registration by Session.Start and its
 * file type. It checks how options are listed, parsed, rejected and saved for new instances. It
 * also checks that a refused licence makes reading and importing do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZalsaNia.Cad.Interop.Revit.DB.Documents;
using ZalsaNia.Kernel.SX.Collections;
using ZalsaNia.Kernel.TX.Documents;
using ZalsaNia.Kernel.TX.Pdm;
using ZalsaNia.Kernel.TX.Pdm.Elements;

namespace ZalsaNia.Cad.Interop.Revit.DB.Tests
{
    public class ImporterTests
    {
        [Fact]
        public void StartRegistersTheRevitImporter()
        {
            Session.Start();

            // DocumentImporterStore.AddImporter appends without checking for duplicates, so this
            // count of one holds only if the importer is registered once in the process.
            IDocumentImporter importer = Assert.Single(DocumentImporterStore.Importers.OfType<RevitDocumentImporter>());
            Assert.Equal("Autodesk Revit", importer.FileTypeName);
            Assert.Equal(new[] { ".rvt" }, importer.FileExtensions);
        }

        [Fact]
        public void OptionsAreGivenSetAndSaved()
        {
            RevitDocumentImporter importer = new RevitDocumentImporter();
            Dictionary<string, string> options = new Dictionary<string, string>();

            importer.GetOptions(options);
            // Sorting the keys ordinally makes the check independent of the order GetOptions adds
            // them in.
            Assert.Equal(new[] { "ANGULAR_FACETED_TOLERANCE", "ANGULAR_PRECISION", "CLEANS_MESH", "CLEAN_TOLERANCE", "CREATES_EXACT_SHAPES", "CREATION_MODE", "FILLS_HOLES", "FINDS_FACES", "MAKES_ONE_FACE" }, options.Keys.OrderBy(key => key, StringComparer.Ordinal));

            // Only the given keys change; options left out keep their values.
            importer.SetOptions(new Dictionary<string, string> { ["CREATION_MODE"] = "FacetedShape", ["CLEAN_TOLERANCE"] = 0.5.ToString(), ["FILLS_HOLES"] = "False" });
            Assert.Equal(RevitDocumentImporter.CreationType.FacetedShape, importer.CreationMode);
            Assert.Equal(0.5, importer.CleanTolerance);
            Assert.False(importer.FillsHoles);

            // A value that does not parse keeps the field; an unknown mode falls back to Polyhedron.
            importer.SetOptions(new Dictionary<string, string> { ["CLEAN_TOLERANCE"] = "fine", ["CREATION_MODE"] = "Wireframe" });
            Assert.Equal(0.5, importer.CleanTolerance);
            Assert.Equal(RevitDocumentImporter.CreationType.Polyhedron, importer.CreationMode);

            // Assert.Throws requires the exact type, so an unknown key must raise a plain
            // Exception, not a subclass.
            Assert.Throws<Exception>(() => importer.SetOptions(new Dictionary<string, string> { ["COLOUR"] = "red" }));

            importer.CreationMode = RevitDocumentImporter.CreationType.FacetedShape;
            // The new importer reads the saved values back, including CleanTolerance and
            // FillsHoles, which were set earlier through SetOptions. So saving covers all options,
            // not only the one just changed.
            importer.SaveOptions();
            RevitDocumentImporter restored = new RevitDocumentImporter();
            Assert.Equal(RevitDocumentImporter.CreationType.FacetedShape, restored.CreationMode);
            Assert.Equal(0.5, restored.CleanTolerance);
            Assert.False(restored.FillsHoles);
        }

        [Fact]
        public void TheRefusedLicenceStopsReadingAndImporting()
        {
            string path = TestModel.Write("element 1 OST_Levels", "text Text Level 1", "element 2 OST_Walls", "int AssocLevelId 1", TestModel.Named("Wall"), TestModel.Box(0, 0, 0, 1, 1, 1));
            PdmProject project = new MemoryPdmClient().AddProject("Project");
            RevitDocumentImporter importer = new RevitDocumentImporter();
            StringList log = new StringList();

            // LicenseManager.IsValid returns false for every module, so the importer is never
            // allowed to run here.
            Assert.False(importer.IsValid());
            importer.ReadNodes(path, null, log);
            Assert.Null(importer.NodesToImport);
            // A refused licence is silent: no nodes are read, nothing is imported or added to the
            // project, and no line is logged.
            Assert.Empty(importer.Import(path, project.RootFolder, true, null, log, new DocumentList()));
            Assert.Empty(project.RootFolder.Items);
            Assert.Empty(project.RootFolder.Folders);
            Assert.Empty(log);
        }
    }
}
