// Stand-in for the Teigha-based Revit reader (ZalsaNia.Cad.Interop.Revit.XK.Teigha): the real one
// decodes .rvt files and is not on this machine. This one reads a plain text model, one statement a
// line, as the README tells.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ZalsaNia.Cad.Interop.Kernel.TX;
using ZalsaNia.Kernel.G.D3;
using ZalsaNia.Kernel.G.D3.Curves;
using ZalsaNia.Kernel.G.D3.Surfaces;
using ZalsaNia.Kernel.SX.Drawing;
using ZalsaNia.Kernel.TX.Properties;
using ZalsaNia.Kernel.TX.Units;
using HostList = ZalsaNia.Kernel.SX.Collections.Generic;

namespace ZalsaNia.Cad.Interop.Revit.XK.Teigha
{
    /// <summary>
    /// A shell of an element's geometry.
    /// </summary>
    public class RvtShellDescriptor
    {
        internal RvtShellDescriptor(Color inColor, Transparency inTransparency, int inFacesCount)
        {
            Color = inColor;
            Transparency = inTransparency;
            FacesCount = inFacesCount;
        }

        /// <summary>
        /// Gets the colour.
        /// </summary>
        public Color Color { get; }

        /// <summary>
        /// Gets the transparency.
        /// </summary>
        public Transparency Transparency { get; }

        /// <summary>
        /// Gets where the shell ends in the lists GetGeometry fills: in the triangle indices for a
        /// mesh, in the faces for a B-rep.
        /// </summary>
        public int FacesCount { get; }
    }

    /// <summary>
    /// An open model.
    /// </summary>
    public class RvtStream : IDisposable
    {
        private class Shell
        {
            public Color Color;
            public Transparency Transparency;
            public readonly List<int> Triangles = new List<int>();
            public readonly List<(Plane Plane, List<Point[]> Loops)> Faces = new List<(Plane Plane, List<Point[]> Loops)>();
        }

        private class Element
        {
            public string Category;
            public bool IsVisible = true;
            public int Owner;
            public Extent Extent = Extent.Empty;
            public readonly Dictionary<string, Property> Properties = new Dictionary<string, Property>();
            public readonly List<Point> Vertices = new List<Point>();
            public readonly List<Shell> Meshes = new List<Shell>();
            public readonly List<Shell> Breps = new List<Shell>();
        }

        // The words of each statement, keyword included; a negative count is a least count.
        private static readonly Dictionary<string, int> wordCounts = new Dictionary<string, int>
        {
            ["unit"] = 2, ["element"] = 3, ["hidden"] = 1, ["owner"] = 2, ["extent"] = 7, ["int"] = 3, ["text"] = -3,
            ["shell"] = 5, ["v"] = 4, ["f"] = 4, ["brep"] = 5, ["plane"] = 7, ["loop"] = -10
        };

        private readonly Dictionary<int, Element> elements = new Dictionary<int, Element>();
        private SimpleUnit lengthUnit;
        private Element element;
        private Shell mesh;
        private Shell brep;
        private List<Point[]> loops;

        /// <summary>
        /// Opens the model; throws InteropException at a line it cannot read.
        /// </summary>
        public RvtStream(string inPath)
        {
            string[] lines = File.ReadAllLines(inPath);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line[0] == '#')
                    continue;
                try
                {
                    Read(line);
                }
                catch (Exception error) when (error is FormatException || error is OverflowException)
                {
                    throw new InteropException(string.Format("{0}, line {1}: cannot read \"{2}\"", Path.GetFileName(inPath), i + 1, line));
                }
            }
        }

        private static double Number(string inWord)
        {
            return double.Parse(inWord, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static Point ReadPoint(string[] inWords, int inFirst)
        {
            return new Point(Number(inWords[inFirst]), Number(inWords[inFirst + 1]), Number(inWords[inFirst + 2]));
        }

        private static void Need(bool inCondition)
        {
            if (!inCondition)
                throw new FormatException();
        }

        private static Shell NewShell(string[] inWords)
        {
            double transparency = Number(inWords[4]);
            Need(transparency >= 0 && transparency <= 1);
            return new Shell { Color = new Color(byte.Parse(inWords[1], CultureInfo.InvariantCulture), byte.Parse(inWords[2], CultureInfo.InvariantCulture), byte.Parse(inWords[3], CultureInfo.InvariantCulture)), Transparency = new Transparency(transparency) };
        }

        private void Read(string inLine)
        {
            string[] words = inLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int count;
            Need(wordCounts.TryGetValue(words[0], out count) && (count > 0 ? words.Length == count : words.Length >= -count));
            Need(element != null || words[0] == "unit" || words[0] == "element");
            switch (words[0])
            {
                case "unit":
                    lengthUnit = new SimpleUnit(words[1]);
                    break;
                case "element":
                    int index = int.Parse(words[1], CultureInfo.InvariantCulture);
                    Need(index >= 1 && !elements.ContainsKey(index));
                    element = elements[index] = new Element { Category = words[2] };
                    mesh = brep = null;
                    loops = null;
                    break;
                case "hidden":
                    element.IsVisible = false;
                    break;
                case "owner":
                    element.Owner = int.Parse(words[1], CultureInfo.InvariantCulture);
                    break;
                case "extent":
                    Point min = ReadPoint(words, 1), max = ReadPoint(words, 4);
                    element.Extent = new Extent(new ZalsaNia.Kernel.G.D1.Extent(min.X, max.X), new ZalsaNia.Kernel.G.D1.Extent(min.Y, max.Y), new ZalsaNia.Kernel.G.D1.Extent(min.Z, max.Z));
                    break;
                case "int":
                    element.Properties[words[1]] = new IntegerProperty(int.Parse(words[2], CultureInfo.InvariantCulture));
                    break;
                case "text":
                    element.Properties[words[1]] = new TextProperty(inLine.Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries)[2]);
                    break;
                case "shell":
                    element.Meshes.Add(mesh = NewShell(words));
                    break;
                case "v":
                    element.Vertices.Add(ReadPoint(words, 1));
                    break;
                case "f":
                    Need(mesh != null);
                    foreach (string word in words.Skip(1))
                    {
                        int vertex = int.Parse(word, CultureInfo.InvariantCulture);
                        Need(vertex >= 0 && vertex < element.Vertices.Count);
                        mesh.Triangles.Add(vertex);
                    }
                    break;
                case "brep":
                    element.Breps.Add(brep = NewShell(words));
                    loops = null;
                    break;
                case "plane":
                    Need(brep != null);
                    loops = new List<Point[]>();
                    brep.Faces.Add((new Plane(ReadPoint(words, 1), ReadPoint(words, 4)), loops));
                    break;
                default: // loop, the last statement left
                    Need(loops != null && (words.Length - 1) % 3 == 0);
                    loops.Add(Enumerable.Range(0, (words.Length - 1) / 3).Select(k => ReadPoint(words, 1 + 3 * k)).ToArray());
                    break;
            }
        }

        private Element Find(int inIndex)
        {
            Element found;
            return elements.TryGetValue(inIndex, out found) ? found : null;
        }

        /// <summary>
        /// Gets the model's length unit, or null.
        /// </summary>
        public SimpleUnit GetLengthUnit()
        {
            return lengthUnit;
        }

        /// <summary>
        /// Gets the highest element index.
        /// </summary>
        public int GetElementCount()
        {
            return elements.Count == 0 ? 0 : elements.Keys.Max();
        }

        /// <summary>
        /// Gets the element's category, or null.
        /// </summary>
        public string GetCategory(int inIndex)
        {
            return Find(inIndex)?.Category;
        }

        /// <summary>
        /// Gets whether the element is shown.
        /// </summary>
        public bool IsVisible(int inIndex)
        {
            return Find(inIndex)?.IsVisible ?? false;
        }

        /// <summary>
        /// Gets the index of the element's owner, or 0.
        /// </summary>
        public int GetOwner(int inIndex)
        {
            return Find(inIndex)?.Owner ?? 0;
        }

        /// <summary>
        /// Gets the element's box, empty when it has none.
        /// </summary>
        public Extent GetExtent(int inIndex)
        {
            return Find(inIndex)?.Extent ?? Extent.Empty;
        }

        /// <summary>
        /// Gets the element's property at inPath; for "head.rest", when the element has none there
        /// and its integer property head names an element, that element's property at rest.
        /// </summary>
        public Property GetProperty(int inIndex, string inPath)
        {
            Element found = Find(inIndex);
            Property property = null;
            if (found == null || found.Properties.TryGetValue(inPath, out property))
                return property;
            int dot = inPath.IndexOf('.');
            if (dot > 0 && found.Properties.TryGetValue(inPath.Substring(0, dot), out property) && property is IntegerProperty reference && elements.ContainsKey(reference.Value))
                return GetProperty(reference.Value, inPath.Substring(dot + 1));
            return null;
        }

        /// <summary>
        /// Fills the lists with the element's mesh: a descriptor per shell, the vertex numbers of
        /// the triangles, three a triangle, and the vertices.
        /// </summary>
        public void GetGeometry(int inIndex, HostList.List<RvtShellDescriptor> outDescriptors, HostList.List<int> outTriangles, HostList.List<Point> outVertices)
        {
            outDescriptors.Clear();
            outTriangles.Clear();
            outVertices.Clear();
            Element found = Find(inIndex);
            if (found == null)
                return;
            foreach (Shell shell in found.Meshes)
            {
                outTriangles.AddRange(shell.Triangles);
                outDescriptors.Add(new RvtShellDescriptor(shell.Color, shell.Transparency, outTriangles.Count));
            }
            outVertices.AddRange(found.Vertices);
        }

        /// <summary>
        /// Fills the lists with the element's B-rep: a descriptor per shell, a surface per face,
        /// per face its number of loops then each loop's number of curves, and the curves.
        /// </summary>
        public void GetGeometry(int inIndex, HostList.List<RvtShellDescriptor> outDescriptors, HostList.List<Surface> outSurfaces, HostList.List<int> outLoops, HostList.List<Curve> outCurves)
        {
            outDescriptors.Clear();
            outSurfaces.Clear();
            outLoops.Clear();
            outCurves.Clear();
            Element found = Find(inIndex);
            if (found == null)
                return;
            foreach (Shell shell in found.Breps)
            {
                foreach ((Plane plane, List<Point[]> faceLoops) in shell.Faces)
                {
                    outSurfaces.Add(plane);
                    outLoops.Add(faceLoops.Count);
                    foreach (Point[] loop in faceLoops)
                    {
                        outLoops.Add(loop.Length);
                        outCurves.AddRange(loop.Select((point, k) => new Line(point, loop[(k + 1) % loop.Length])));
                    }
                }
                outDescriptors.Add(new RvtShellDescriptor(shell.Color, shell.Transparency, outSurfaces.Count));
            }
        }

        /// <summary>
        /// Closes the model.
        /// </summary>
        public void Dispose()
        {
            elements.Clear();
        }
    }
}
