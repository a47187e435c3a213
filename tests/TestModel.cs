using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZalsaNia.Cad.Interop.Revit.DB.Documents;
using ZalsaNia.Cad.Interop.Revit.XK.Teigha;
using ZalsaNia.Kernel.GR.Algorithms;

namespace ZalsaNia.Cad.Interop.Revit.DB.Tests
{
    /// <summary>
    /// Writes small text models and reads them the way ReadNodes does.
    /// </summary>
    internal static class TestModel
    {
        /// <summary>
        /// Writes the statements to a new .rvt file and gives its path.
        /// </summary>
        public static string Write(params string[] inStatements)
        {
            string path = Path.Combine(Path.GetTempPath(), "model" + Path.GetRandomFileName().Replace(".", "") + ".rvt");
            File.WriteAllLines(path, inStatements);
            return path;
        }

        /// <summary>
        /// The statements of a closed box mesh shell whose vertices are numbered from inFirst.
        /// </summary>
        public static string Box(double inX0, double inY0, double inZ0, double inX1, double inY1, double inZ1, int inFirst = 0, string inColour = "200 200 200 0")
        {
            IEnumerable<string> vertices = Enumerable.Range(0, 8).Select(i => string.Format(System.Globalization.CultureInfo.InvariantCulture, "v {0} {1} {2}", (i & 1) == 0 ? inX0 : inX1, (i & 2) == 0 ? inY0 : inY1, (i & 4) == 0 ? inZ0 : inZ1));
            int[] faces = { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            IEnumerable<string> triangles = Enumerable.Range(0, 12).Select(t => string.Format("f {0} {1} {2}", faces[3 * t] + inFirst, faces[3 * t + 1] + inFirst, faces[3 * t + 2] + inFirst));
            return string.Join("\n", new[] { "shell " + inColour }.Concat(vertices).Concat(triangles));
        }

        /// <summary>
        /// The statements of a family name and, when given, a type name.
        /// </summary>
        public static string Named(string inFamily, string inType = null)
        {
            return "text MasterSymbolId.FamilyId.Name " + inFamily + (inType == null ? "" : "\ntext MasterSymbolId.PartitionSurrogateId.Name " + inType);
        }

        /// <summary>
        /// Reads the model's node tree as ReadNodes builds it.
        /// </summary>
        public static IList<RvtTree.Node> Read(string inPath, ShapeBuilder inShapeBuilder, out RvtStream outStream)
        {
            List<RvtTree.Node> nodes = new List<RvtTree.Node>();
            outStream = new RvtStream(inPath);
            new RvtTree(Path.GetFileNameWithoutExtension(inPath), outStream, inShapeBuilder).MakeNodes(null, nodes);
            return nodes;
        }

        /// <summary>
        /// Describes a tree as "name class[child, child]".
        /// </summary>
        public static string Describe(RvtTree.Node inNode)
        {
            return inNode.Name + " " + inNode.IfcClassName + (inNode.Children.Count == 0 ? "" : "[" + string.Join(", ", inNode.Children.Select(Describe)) + "]");
        }
    }
}
