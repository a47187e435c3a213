/*
 * Loads the model file named by the single argument and prints what an importer makes of it,
 * returning 0 on success or 1 on a usage or lookup error. First an in-memory PDM with one project
 * is made current and the session is started, then an importer is picked by the file's extension.
 * Its file type, licence state and options are printed. ReadNodes fills the importer's node tree,
 * printed depth-first, then Import adds documents under the project's root folder. One log
 * collects both steps' messages and is printed last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZalsaNia.Cad.Interop.Revit.DB.Documents;
using ZalsaNia.Kernel.DB.Documents;
using ZalsaNia.Kernel.SX.Collections;
using ZalsaNia.Kernel.TX.Documents;
using ZalsaNia.Kernel.TX.Pdm;
using ZalsaNia.Kernel.TX.Pdm.Elements;

namespace ZalsaNia.Cad.Interop.Revit.DB.Example
{
    /// <summary>
    /// Does the CAD host's part: an in-memory PDM with one project, the plug-in's start, and one
    /// import of the model named on the command line.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Recurses depth-first, adding two spaces of indent per level; a node with no IFC class
        /// name prints as "project".
        /// </summary>
        private static void PrintNode(RvtTree.Node inNode, string inIndent)
        {
            Console.WriteLine("{0}{1} ({2})", inIndent, inNode.Name, inNode.IfcClassName ?? "project");
            foreach (RvtTree.Node child in inNode.Children)
                PrintNode(child, inIndent + "  ");
        }

        private static int Main(string[] inArguments)
        {
            if (inArguments.Length != 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- MODEL.rvt");
                return 1;
            }
            string fullName = Path.GetFullPath(inArguments[0]);

            MemoryPdmClient client = new MemoryPdmClient();
            PdmProject project = client.AddProject("Example");
            PdmClientStore.CurrentPdmClient = client;

            Session.Start();

            string extension = Path.GetExtension(fullName);
            // Path.GetExtension keeps the leading dot, and the match ignores case, so "a.RVT" and
            // "a.rvt" find the same importer; when several list the extension, the first
            // registered wins.
            IDocumentImporter importer = DocumentImporterStore.Importers.FirstOrDefault(found => found.FileExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase));
            if (importer == null)
            {
                Console.Error.WriteLine("No importer reads \"{0}\" files.", extension);
                return 1;
            }
            Console.WriteLine("File type: {0}", importer.FileTypeName);
            Console.WriteLine("Licence valid: {0}", importer.IsValid());

            Dictionary<string, string> options = new Dictionary<string, string>();
            importer.GetOptions(options);
            Console.WriteLine("Options:");
            foreach (KeyValuePair<string, string> option in options)
                Console.WriteLine("  {0} = {1}", option.Key, option.Value);

            StringList log = new StringList();
            importer.ReadNodes(fullName, null, log);
            // The cast requires the chosen importer to be a RevitDocumentImporter; any other type
            // throws InvalidCastException here.
            IList<RvtTree.Node> nodes = ((RevitDocumentImporter)importer).NodesToImport;
            if (nodes == null || nodes.Count == 0)
                Console.WriteLine("No node was read.");
            else
            {
                Console.WriteLine("Nodes:");
                foreach (RvtTree.Node node in nodes)
                    PrintNode(node, "  ");
            }

            // Reuses the log from ReadNodes, so its lines come out together with the import's in
            // the loop below.
            DocumentList documents = importer.Import(fullName, project.RootFolder, true, null, log, new DocumentList());
            Console.WriteLine("Imported documents: {0}", documents.Count);
            foreach (Document document in documents)
                Console.WriteLine("  {0} ({1})", document.Name.NotLocalizedString, document.GetType().Name);
            foreach (string line in log)
                Console.WriteLine("Log: {0}", line);
            return 0;
        }
    }
}
