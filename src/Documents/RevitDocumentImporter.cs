using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using ZalsaNia.Cad.Interop.Kernel.TX;
using ZalsaNia.Cad.Interop.Kernel.TX.Documents;
using ZalsaNia.Cad.Interop.Kernel.TX.Tools;
using ZalsaNia.Cad.Interop.Revit.XK.Teigha;
using ZalsaNia.Kernel.GR.Algorithms;
using ZalsaNia.Kernel.SX;
using ZalsaNia.Kernel.SX.Collections;
using ZalsaNia.Kernel.SX.Collections.Generic;
using ZalsaNia.Kernel.SX.Globalization;
using ZalsaNia.Kernel.SX.Protection;
using ZalsaNia.Kernel.TX.Documents;
using ZalsaNia.Kernel.TX.Pdm;
using ZalsaNia.Kernel.TX.Undo;

namespace ZalsaNia.Cad.Interop.Revit.DB.Documents
{
    /// <summary>
    /// Importer of Revit documents.
    /// </summary>
    internal class RevitDocumentImporter : IDocumentImporter
    {
        private static string fileTypeName = "Autodesk Revit";
        private static string[] fileExtensions = new string[] { ".rvt" };

        /// <summary>
        /// Creation modes
        /// </summary>
        public enum CreationType
        {
            /// <summary>
            /// Exact polyhedron
            /// </summary>
            Polyhedron,

            /// <summary>
            /// Faceted Brep
            /// </summary>
            FacetedShape
        }

        // client options of the importer
        private Dictionary<string, string> options;

        // to show or not a progress bar while translating
        private bool showsProgressBar;
        #region RVT

        private bool createsExactShapes;
        private bool makesOneFace;
        private double angularPrecision;
        private bool cleansMesh;
        private double cleanTolerance;
        private bool findsFaces;
        private double angularFacetedTolerance;
        private bool fillsHoles;

        private CreationType creationMode;
        private IList<RvtTree.Node> nodesToImport;
        private RvtStream rvtStream;
        // the file that ReadNodes opened rvtStream on and read nodesToImport from
        private string rvtFullName;
        #endregion

        /// <summary>
        /// Initialize a new instance of Importer.
        /// </summary>
        public RevitDocumentImporter()
        {
            nodesToImport = null;
            rvtStream = null;

            showsProgressBar = true;

            createsExactShapes = false;
            makesOneFace = false;
            // 15 degrees in radians: 15 × π / 180 ≈ 0.2618.
            angularPrecision = 15 * Math.PI / 180;
            cleansMesh = true;
            cleanTolerance = 1.0E-5;
            findsFaces = true;
            angularFacetedTolerance = 15 * Math.PI / 180;
            fillsHoles = true;

            options = new Dictionary<string, string>();

            // restoring default options saved in ZalsaNia settings
            RestoreOptions();

            SetImporterOptions();
        }

        /// <summary>
        /// Gets the nodes of items to import
        /// </summary>
        public IList<RvtTree.Node> NodesToImport
        {
            get { return nodesToImport; }
        }

        /// <summary>
        /// Determines, whether to show or not a progress bar during translation.
        /// </summary>
        public bool ShowsProgressBar
        {
            get { return showsProgressBar; }
            set { showsProgressBar = value; }
        }

        /// <summary>
        /// Determines if the exact shapes will be created.
        /// </summary>
        public bool CreatesExactShapes
        {
            get { return createsExactShapes; }
            set { createsExactShapes = value; }
        }

        /// <summary>
        /// Determines if one ZalsaNia face will contain all RVT faces.
        /// </summary>
        public bool MakesOneFace
        {
            get { return makesOneFace; }
            set { makesOneFace = value; }
        }

        /// <summary>
        /// Determines the angular precision of the ZalsaNia shape.
        /// </summary>
        public double AngularPrecision
        {
            get { return angularPrecision; }
            set { angularPrecision = value; }
        }

        /// <summary>
        /// Determines if the mesh cleaner process will be executed.
        /// </summary>
        public bool CleansMesh
        {
            get { return cleansMesh; }
            set { cleansMesh = value; }
        }

        /// <summary>
        /// Determines the clean tolerance of the ZalsaNia GTri.
        /// </summary>
        public double CleanTolerance
        {
            get { return cleanTolerance; }
            set { cleanTolerance = value; }
        }

        /// <summary>
        /// Determines if the faces detector process will be executed.
        /// </summary>
        public bool FindsFaces
        {
            get { return findsFaces; }
            set { findsFaces = value; }
        }

        /// <summary>
        /// Determines the angular faceted tolerance of the ZalsaNia GTri.
        /// </summary>
        public double AngularFacetedTolerance
        {
            get { return angularFacetedTolerance; }
            set { angularFacetedTolerance = value; }
        }

        /// <summary>
        /// Determines if the fill holes process will be executed.
        /// </summary>
        public bool FillsHoles
        {
            get { return fillsHoles; }
            set { fillsHoles = value; }
        }

        /// <summary>
        /// Determines the current creation mode.
        /// </summary>
        public CreationType CreationMode
        {
            get { return creationMode; }
            set { creationMode = value; }
        }

        /// <summary>
        /// Reset importer fields
        /// </summary>
        private void Reset()
        {
            nodesToImport = null;
            if (rvtStream != null)
            {
                rvtStream.Dispose();
                rvtStream = null;
            }
        }

        /// <summary>
        /// Restore options. They are saved in ZalsaNia settings.
        /// </summary>
        protected void RestoreOptions()
        {
            #region RVT

            // The current field value is the fallback when the setting is missing, so these calls
            // must run after the constructor has set the defaults.
            options["MAKES_ONE_FACE"] = ZalsaNia.Kernel.SX.Config.GetStringValue(GetType(), "MAKES_ONE_FACE", MakesOneFace.ToString());
            options["ANGULAR_PRECISION"] = ZalsaNia.Kernel.SX.Config.GetStringValue(GetType(), "ANGULAR_PRECISION", AngularPrecision.ToString());
            options["CLEANS_MESH"] = ZalsaNia.Kernel.SX.Config.GetStringValue(GetType(), "CLEANS_MESH", CleansMesh.ToString());
            options["CLEAN_TOLERANCE"] = ZalsaNia.Kernel.SX.Config.GetStringValue(GetType(), "CLEAN_TOLERANCE", CleanTolerance.ToString());
            options["FINDS_FACES"] = ZalsaNia.Kernel.SX.Config.GetStringValue(GetType(), "FINDS_FACES", FindsFaces.ToString());
            options["ANGULAR_FACETED_TOLERANCE"] = ZalsaNia.Kernel.SX.Config.GetStringValue(GetType(), "ANGULAR_FACETED_TOLERANCE", AngularFacetedTolerance.ToString());
            options["FILLS_HOLES"] = ZalsaNia.Kernel.SX.Config.GetStringValue(GetType(), "FILLS_HOLES", FillsHoles.ToString());
            options["CREATION_MODE"] = ZalsaNia.Kernel.SX.Config.GetStringValue(GetType(), "CREATION_MODE", CreationMode.ToString());
            options["CREATES_EXACT_SHAPES"] = ZalsaNia.Kernel.SX.Config.GetStringValue(GetType(), "CREATES_EXACT_SHAPES", CreatesExactShapes.ToString());

            #endregion
        }

        /// <summary>
        /// Set importer options.
        /// </summary>
        protected void SetImporterOptions()
        {
            bool isEnabled;

            #region RVT

            if (bool.TryParse(options["MAKES_ONE_FACE"], out isEnabled))
                MakesOneFace = isEnabled;
            double value;
            // The strings come from ToString and TryParse with the current culture, so a value
            // saved under a culture whose decimal separator differs may fail to parse and keep the
            // default.
            if (double.TryParse(options["ANGULAR_PRECISION"], out value))
                AngularPrecision = value;
            if (bool.TryParse(options["CLEANS_MESH"], out isEnabled))
                CleansMesh = isEnabled;
            if (double.TryParse(options["CLEAN_TOLERANCE"], out value))
                CleanTolerance = value;
            if (bool.TryParse(options["FINDS_FACES"], out isEnabled))
                FindsFaces = isEnabled;
            if (double.TryParse(options["ANGULAR_FACETED_TOLERANCE"], out value))
                AngularFacetedTolerance = value;
            if (bool.TryParse(options["FILLS_HOLES"], out isEnabled))
                FillsHoles = isEnabled;

            string strType = options["CREATION_MODE"];
            // Any unrecognised or empty mode string falls back to Polyhedron.
            switch (strType)
            {
                case "FacetedShape":
                    CreationMode = CreationType.FacetedShape;
                    break;
                case "Polyhedron":
                default:
                    CreationMode = CreationType.Polyhedron;
                    break;
            }
            if (bool.TryParse(options["CREATES_EXACT_SHAPES"], out isEnabled))
                CreatesExactShapes = isEnabled;

            #endregion
        }

        /// <summary>
        /// Saves options in ZalsaNia settings.
        /// </summary>
        public void SaveOptions()
        {
            #region RVT

            options["MAKES_ONE_FACE"] = MakesOneFace.ToString();
            options["ANGULAR_PRECISION"] = AngularPrecision.ToString();
            options["CLEANS_MESH"] = CleansMesh.ToString();
            options["CLEAN_TOLERANCE"] = CleanTolerance.ToString();
            options["FINDS_FACES"] = FindsFaces.ToString();
            options["ANGULAR_FACETED_TOLERANCE"] = AngularFacetedTolerance.ToString();
            options["FILLS_HOLES"] = FillsHoles.ToString();
            options["CREATION_MODE"] = CreationMode.ToString();
            options["CREATES_EXACT_SHAPES"] = CreatesExactShapes.ToString();

            // Every key in the dictionary is written out, including any that came from an
            // override.
            foreach (string key in options.Keys)
                ZalsaNia.Kernel.SX.Config.SetStringValue(GetType(), key, options[key]);

            #endregion
        }

        #region IDocumentImporter

        /// <summary>
        /// Gets the name of the managed file type.
        /// </summary>
        public string FileTypeName
        {
            get { return fileTypeName; }
        }

        /// <summary>
        /// Gets the file extensions of the managed file type.
        /// </summary>
        public string[] FileExtensions
        {
            get { return fileExtensions; }
        }

        /// <summary>
        /// True when inDocument can receive inside.
        /// </summary>
        public bool CanInclude(IDocument inDocument)
        {
            return false;
        }

        /// <summary>
        /// Determines, whether the resource or the document is valid or not.
        /// </summary>
        public bool IsValid()
        {
            // The licence is taken only to check it and is released at once when it is valid, so
            // this check holds nothing for a later import.
            LicenseModule module = LicenseModule.Other_RevittExport;
            bool isValid = LicenseManager.IsValid(module, true);
            if (isValid)
                LicenseManager.Release(module);

            return isValid;
        }

        /// <summary>
        /// Gets a value indicating whether library can be imported.
        /// </summary>
        public bool CanImportLibrary()
        {
            return false;
        }

        /// <summary>
        /// Gets the list of importer's options. They use to define some specific behavior during importing.
        /// </summary>
        /// <param name="inOptions"></param>
        public void GetOptions(Dictionary<string, string> inOptions)
        {
            // The caller's dictionary is cleared and then filled with a copy, so changing it does
            // not change this importer's options.
            inOptions.Clear();

            foreach (string key in options.Keys)
                inOptions.Add(key, options[key]);
        }

        /// <summary>
        /// Sets the client options of importer. They are used to customize the behavior of translator during importing.
        /// </summary>
        public void SetOptions(Dictionary<string, string> inOptions)
        {
            // the options to go back to when a key is unknown
            Dictionary<string, string> previousOptions = new Dictionary<string, string>(options);
            foreach (string key in inOptions.Keys)
            {
                // Only keys filled in by RestoreOptions are accepted; an unknown key throws
                // partway through, after the keys copied so far are put back.
                if (!options.ContainsKey(key))
                {
                    options = previousOptions;
                    throw new Exception("Option " + key + " not available for the importer");
                }
                options[key] = inOptions[key];
            }

            // Parses the strings into the fields; a value that does not parse leaves the previous
            // field value in place.
            SetImporterOptions();
        }

        /// <summary>
        /// It imports the data from external file (inFullName) to ZalsaNia document.
        /// </summary>
        public DocumentList Import(string inFullName, INodeObject inPdmContainer, bool inSaveDocuments, Dictionary<string, string> inOptions, StringList outLog, DocumentList outBadDocuments)
        {
            DocumentList importedDocuments = new DocumentList();

            if (!File.Exists(inFullName))
            {
                Reset();
                return importedDocuments;
            }

            LicenseModule module = LicenseModule.Other_RevittExport;
            // The second argument appears to take a licence, which the finally block releases;
            // when the check fails the method returns before the try, so no release is made.
            if (!LicenseManager.IsValid(module, true))
            {
                Reset();
                return importedDocuments;
            }

            StackedProgressDisplayer displayer = null;

            string logError = null;
            // the options to go back to after an override
            Dictionary<string, string> previousOptions = new Dictionary<string, string>(options);

            try
            {
                // overriding of default importer options
                if (inOptions != null)
                {
                    foreach (string key in inOptions.Keys)
                    {
                        // An unknown key throws before the remaining keys are copied; the error
                        // is logged by the catch below, and the finally block puts the earlier
                        // keys back.
                        if (!options.ContainsKey(key))
                            throw new Exception("Option " + key + " not available for the importer");
                        options[key] = inOptions[key];
                    }

                    SetImporterOptions();
                }

                using (new NewUndoManagerDeactivation())
                {
                    // creating progress bar
                    if (showsProgressBar)
                        displayer = new ZalsaNiaStackedProgressDisplayer(Path.GetFileName(inFullName), 100);

                    // The stream stays open from a preceding ReadNodes; opening it again here
                    // would leave that instance without an owner and never disposed. A stream
                    // and nodes read from another file are let go.
                    if (inFullName != rvtFullName)
                        Reset();
                    if (rvtStream == null)
                        rvtStream = new RvtStream(inFullName); // open the file

                    #region One RVT

                    // Create model > table of Nodes
                    string docName = Path.GetFileNameWithoutExtension(inFullName);

                    IList<RvtTree.Node> nodes;
                    // A null or empty node list means ReadNodes was not called or found nothing,
                    // so the tree is read here from the stream opened just above.
                    if (nodesToImport == null || nodesToImport.Count == 0)
                    {
                        nodes = new ZalsaNia.Kernel.SX.Collections.Generic.List<RvtTree.Node>();

                        RvtTree rvtTree;
                        // Only Polyhedron mode gives the tree a shape builder configured with the
                        // one-face and angular precision options; faceted mode passes null and
                        // uses the cleaning options in the importer instead.
                        if (creationMode == CreationType.Polyhedron)
                        {
                            ShapeBuilder shapeBuilder = new ShapeBuilder(ZalsaNia.Kernel.SX.Version.Current);
                            shapeBuilder.MakesOneFaceItem = makesOneFace;
                            shapeBuilder.AngularPrecision = angularPrecision;

                            rvtTree = new RvtTree(docName, rvtStream, shapeBuilder);
                        }
                        else
                            rvtTree = new RvtTree(docName, rvtStream, null);

                        if (displayer != null)
                        {
                            // There are two progress steps: reading the nodes here and creating
                            // the parts below.
                            displayer.NewProgression(2); // 2 steps for reading and creating parts
                            rvtTree.MakeNodes(displayer, nodes);
                            displayer.UpdateProgress();
                        }
                        else
                            rvtTree.MakeNodes(null, nodes);
                    }
                    else
                        nodes = nodesToImport;

                    // translate and export data
                    if (nodes != null && nodes.Count > 0)
                    {
                        INodeObject pdmFolder;
                        // A folder named after the file is created only when there are several top
                        // nodes or the single node has children; a lone childless node goes
                        // straight into the given container.
                        if (nodes.Count > 1 || (nodes[0].Children != null && nodes[0].Children.Count > 0))
                        {
                            // Create a new folder in the pdm hierarchy of ZalsaNia
                            pdmFolder = inPdmContainer.AddFolder(new LocalizableString(docName), true);
                        }
                        else
                            pdmFolder = inPdmContainer;

                        IfcDocumentMaker documentMaker = new IfcDocumentMaker(PdmClientStore.CurrentPdmClient, pdmFolder);

                        RvtImporter importer;
                        // The mesh cleaning, face finding and hole filling settings are passed on
                        // only in faceted mode.
                        if (creationMode == CreationType.Polyhedron)
                            importer = new RvtImporter(rvtStream, documentMaker, importedDocuments, createsExactShapes);
                        else
                            importer = new RvtImporter(rvtStream, documentMaker, importedDocuments, createsExactShapes, cleansMesh, cleanTolerance, findsFaces, angularFacetedTolerance, fillsHoles);

                        // Each top node is one progress step.
                        if (displayer != null)
                            displayer.NewProgression(nodes.Count);

                        foreach (RvtTree.Node node in nodes)
                        {
                            importer.Import(node, displayer);

                            if (displayer != null)
                                displayer.UpdateProgress(); // update progress
                        }

                        // Managing the folder
                        if (importedDocuments.Count > 0)
                        {
                            // We move the first model to the container
                            if (inPdmContainer != pdmFolder)
                            {
                                // The first imported document is moved out of the new folder up to
                                // the caller's container, while the rest stay in the folder and,
                                // when the caller asks it, are saved one by one, from index 1.
                                IDocumentItem item = importedDocuments[0].ManagingPdm.SearchDocumentItem(importedDocuments[0]);
                                if (item != null)
                                {
                                    item.Move(inPdmContainer);
                                }
                            }

                            // We save the other models of the folder, when the caller asks it
                            for (int i = 1; inSaveDocuments && i < importedDocuments.Count; i++)
                            {
                                // Only documents held by a PDM can be looked up and saved; any
                                // other document is left as it is.
                                if ((importedDocuments[i].IsManagedByPdm) && (importedDocuments[i].ManagingPdm != null))
                                {
                                    IDocumentItem item = importedDocuments[i].ManagingPdm.SearchDocumentItem(importedDocuments[i]);
                                    if (item != null)
                                    {
                                        item.Save();
                                    }
                                }
                            }

                        }
                    }

                    #endregion
                }
            }
            catch (InteropException error)
            {
                // The translator's message is appended to the localised failure text; any other
                // exception gets the failure text alone.
                logError = string.Format("{0} {1}", Kernel.TX.Resources.Manager.GetString("The translator has failed."), error.Message);
            }
            catch
            {
                logError = Kernel.TX.Resources.Manager.GetString("The translator has failed.");
            }
            finally
            {
                // restoring the importer options from before the override, also when it failed
                if (inOptions != null)
                {
                    options = previousOptions;
                    SetImporterOptions();
                }

                // The licence taken by IsValid above is released on every path through the try,
                // including failures; the early returns before the try never reach this block.
                LicenseManager.Release(module);

                if (displayer != null)
                {
                    displayer.Dispose();
                }

                // Reset disposes the stream and clears nodesToImport after every import, whether
                // it succeeded or failed, so nodes from ReadNodes serve one Import only.
                Reset();
            }

            // if there is any error
            if (logError != null)
            {
                outLog.Add(logError);
            }

            return importedDocuments;
        }

        /// <summary>
        /// Importer doesn't include Revit data.
        /// </summary>
        public DocumentList Include(string inFullName, IDocument inDocument, Dictionary<string, string> inOptions, StringList outLog, DocumentList outBadDocuments)
        {
            Reset();
            return null;
        }

        /// <summary>
        /// Importer cannot import library.
        /// </summary>
        public void ImportLibrary(string inFolderName)
        {
            Reset();
        }

        /// <summary>
        /// Reads the nodes stores them in the public NodesToImport
        /// </summary>
        public void ReadNodes(string inFullName, Dictionary<string, string> inOptions, StringList outLog)
        {
            Reset();
            if (!File.Exists(inFullName))
                return;

            LicenseModule module = LicenseModule.Other_RevittExport;
            if (!LicenseManager.IsValid(module, true))
                return;

            StackedProgressDisplayer displayer = null;

            string logError = null;
            // the options to go back to after an override
            Dictionary<string, string> previousOptions = new Dictionary<string, string>(options);

            try
            {
                // overriding of default importer options
                if (inOptions != null)
                {
                    foreach (string key in inOptions.Keys)
                    {
                        if (!options.ContainsKey(key))
                            throw new Exception("Option " + key + " not available for the importer");
                        options[key] = inOptions[key];
                    }

                    SetImporterOptions();
                }

                using (new NewUndoManagerDeactivation())
                {
                    // creating progress bar
                    if (showsProgressBar)
                        displayer = new ZalsaNiaStackedProgressDisplayer(Path.GetFileName(inFullName), 100);

                    // ReadNodes opens the stream and fills nodesToImport, and does not reset them
                    // at the end, so the next Import call of the same file reuses both: it skips
                    // opening the file again and imports these nodes instead of building a new
                    // tree. Any other call that resets in between throws that state away.
                    nodesToImport = new ZalsaNia.Kernel.SX.Collections.Generic.List<RvtTree.Node>();
                    rvtStream = new RvtStream(inFullName); // open the file
                    rvtFullName = inFullName;

                    #region One RVT

                    // Create model > table of Nodes
                    string docName = Path.GetFileNameWithoutExtension(inFullName);

                    RvtTree rvtTree;
                    if (creationMode == CreationType.Polyhedron)
                    {
                        ShapeBuilder shapeBuilder = new ShapeBuilder(ZalsaNia.Kernel.SX.Version.Current);
                        shapeBuilder.MakesOneFaceItem = makesOneFace;
                        shapeBuilder.AngularPrecision = angularPrecision;

                        rvtTree = new RvtTree(docName, rvtStream, shapeBuilder);
                    }
                    else
                        rvtTree = new RvtTree(docName, rvtStream, null);

                    rvtTree.MakeNodes(displayer, nodesToImport);

                    #endregion
                }
            }
            catch (InteropException error)
            {
                logError = string.Format("{0} {1}", Kernel.TX.Resources.Manager.GetString("The translator has failed."), error.Message);
            }
            catch
            {
                logError = Kernel.TX.Resources.Manager.GetString("The translator has failed.");
            }
            finally
            {
                // restoring the importer options from before the override, also when it failed
                if (inOptions != null)
                {
                    options = previousOptions;
                    SetImporterOptions();
                }

                LicenseManager.Release(module);

                if (displayer != null)
                {
                    displayer.Dispose();
                }
            }

            // if there is any error
            if (logError != null)
            {
                outLog.Add(logError);
            }
        }

        #endregion
    }
}
