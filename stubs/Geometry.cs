// Stand-in for the CAD host's geometry kernel (ZalsaNia.Kernel.G): the real one is a modeller that
// ships with the host, which is not on this machine. Extents intersect for real; shapes are plain
// lists of faces, each a surface with its loops of curves, which the makers build from what they
// are given and the sewer joins by their shared edges.
using System;
using System.Collections.Generic;
using System.Linq;
using ZalsaNia.Kernel.DB.Entities;
using ZalsaNia.Kernel.G.D3.Curves;
using ZalsaNia.Kernel.G.D3.Surfaces;
using ZalsaNia.Kernel.GR.Displays;
using ZalsaNia.Kernel.TX.Items;

namespace ZalsaNia.Kernel.G
{
    /// <summary>
    /// The geometry of an entity: a shape or a polyhedron.
    /// </summary>
    public abstract class Geometry
    {
        /// <summary>
        /// Gets the key that names the geometry's items.
        /// </summary>
        public ItemMonikerKey DefaultMonikers { get; private set; }

        /// <summary>
        /// Names the geometry's items after inKey.
        /// </summary>
        public void SetDefaultMonikers(ItemMonikerKey inKey)
        {
            DefaultMonikers = inKey;
        }
    }
}

namespace ZalsaNia.Kernel.G.D1
{
    /// <summary>
    /// An interval; empty when Min is above Max.
    /// </summary>
    public readonly struct Extent
    {
        /// <summary>
        /// Initializes the interval [inMin, inMax].
        /// </summary>
        public Extent(double inMin, double inMax)
        {
            Min = inMin;
            Max = inMax;
        }

        /// <summary>
        /// Gets the low end.
        /// </summary>
        public double Min { get; }

        /// <summary>
        /// Gets the high end.
        /// </summary>
        public double Max { get; }

        internal static Extent Empty => new Extent(1, 0);

        internal bool IsEmpty => Min > Max;

        internal double Span => Max - Min;

        internal bool Intersects(Extent inOther)
        {
            return !IsEmpty && !inOther.IsEmpty && Min <= inOther.Max && inOther.Min <= Max;
        }
    }
}

namespace ZalsaNia.Kernel.G.D2
{
    /// <summary>
    /// A plan area: an X interval and a Y interval.
    /// </summary>
    public readonly struct Extent
    {
        /// <summary>
        /// Initializes the area.
        /// </summary>
        public Extent(D1.Extent inXExtent, D1.Extent inYExtent)
        {
            XExtent = inXExtent;
            YExtent = inYExtent;
        }

        /// <summary>
        /// Gets the X interval.
        /// </summary>
        public D1.Extent XExtent { get; }

        /// <summary>
        /// Gets the Y interval.
        /// </summary>
        public D1.Extent YExtent { get; }

        /// <summary>
        /// True when the two areas share a point, touching included.
        /// </summary>
        public bool Intersects(Extent inOther)
        {
            return XExtent.Intersects(inOther.XExtent) && YExtent.Intersects(inOther.YExtent);
        }
    }
}

namespace ZalsaNia.Kernel.G.D3
{
    /// <summary>
    /// A point, or a vector.
    /// </summary>
    /// <param name="X">X coordinate.</param>
    /// <param name="Y">Y coordinate.</param>
    /// <param name="Z">Z coordinate.</param>
    public readonly record struct Point(double X, double Y, double Z)
    {
        /// <summary>
        /// Gets the edge between two points, the same whichever way it is walked.
        /// </summary>
        internal static (Point, Point) Edge(Point inA, Point inB)
        {
            return (inA.X, inA.Y, inA.Z).CompareTo((inB.X, inB.Y, inB.Z)) <= 0 ? (inA, inB) : (inB, inA);
        }
    }

    /// <summary>
    /// An axis-aligned box; empty when one of its intervals is.
    /// </summary>
    public readonly struct Extent
    {
        /// <summary>
        /// The corners of the box: bit 1 takes the X max, bit 2 the Y max, bit 4 the Z max.
        /// </summary>
        public enum Corners
        {
            /// <summary>X max, Y min, Z min.</summary>
            Xmax_Ymin_Zmin = 1,
            /// <summary>X min, Y max, Z min.</summary>
            Xmin_Ymax_Zmin = 2,
            /// <summary>X max, Y max, Z min.</summary>
            Xmax_Ymax_Zmin = 3,
            /// <summary>X min, Y min, Z max.</summary>
            Xmin_Ymin_Zmax = 4,
            /// <summary>X max, Y min, Z max.</summary>
            Xmax_Ymin_Zmax = 5,
            /// <summary>X min, Y max, Z max.</summary>
            Xmin_Ymax_Zmax = 6
        }

        /// <summary>
        /// Initializes the box from its three intervals.
        /// </summary>
        public Extent(D1.Extent inXExtent, D1.Extent inYExtent, D1.Extent inZExtent)
        {
            XExtent = inXExtent;
            YExtent = inYExtent;
            ZExtent = inZExtent;
        }

        internal static Extent Empty => new Extent(D1.Extent.Empty, D1.Extent.Empty, D1.Extent.Empty);

        /// <summary>
        /// Gets the X interval.
        /// </summary>
        public D1.Extent XExtent { get; }

        /// <summary>
        /// Gets the Y interval.
        /// </summary>
        public D1.Extent YExtent { get; }

        internal D1.Extent ZExtent { get; }

        /// <summary>
        /// Gets the bottom.
        /// </summary>
        public double ZMin => ZExtent.Min;

        /// <summary>
        /// True when the box holds no point.
        /// </summary>
        public bool IsEmpty => XExtent.IsEmpty || YExtent.IsEmpty || ZExtent.IsEmpty;

        /// <summary>
        /// Gets the lowest corner.
        /// </summary>
        public Point Min => new Point(XExtent.Min, YExtent.Min, ZExtent.Min);

        /// <summary>
        /// Gets the highest corner.
        /// </summary>
        public Point Max => new Point(XExtent.Max, YExtent.Max, ZExtent.Max);

        /// <summary>
        /// Gets the size along X.
        /// </summary>
        public double XSpan => XExtent.Span;

        /// <summary>
        /// Gets the size along Y.
        /// </summary>
        public double YSpan => YExtent.Span;

        /// <summary>
        /// Gets the size along Z.
        /// </summary>
        public double ZSpan => ZExtent.Span;

        /// <summary>
        /// Gets a corner.
        /// </summary>
        public Point GetCorner(Corners inCorner)
        {
            int bits = (int)inCorner;
            return new Point((bits & 1) != 0 ? XExtent.Max : XExtent.Min, (bits & 2) != 0 ? YExtent.Max : YExtent.Min, (bits & 4) != 0 ? ZExtent.Max : ZExtent.Min);
        }

        internal bool Intersects(Extent inOther)
        {
            return XExtent.Intersects(inOther.XExtent) && YExtent.Intersects(inOther.YExtent) && ZExtent.Intersects(inOther.ZExtent);
        }
    }
}

namespace ZalsaNia.Kernel.G.D3.Generic
{
    /// <summary>
    /// Values filed by box, found by the boxes they intersect. The stand-in scans a plain list.
    /// </summary>
    public class ExtentTree<T>
    {
        private readonly List<(Extent Extent, T Value)> entries = new List<(Extent Extent, T Value)>();

        /// <summary>
        /// Files the value under the box.
        /// </summary>
        public void InsertExtent(Extent inExtent, T inValue)
        {
            entries.Add((inExtent, inValue));
        }

        /// <summary>
        /// Adds to outValues the value of every box that intersects inExtent, touching included.
        /// </summary>
        public void GetIntersection(Extent inExtent, ICollection<T> outValues)
        {
            foreach ((Extent Extent, T Value) entry in entries)
            {
                if (entry.Extent.Intersects(inExtent))
                    outValues.Add(entry.Value);
            }
        }
    }
}

namespace ZalsaNia.Kernel.G.D3.Curves
{
    /// <summary>
    /// A bounded curve.
    /// </summary>
    public abstract class Curve
    {
        /// <summary>
        /// Initializes the curve with its ends.
        /// </summary>
        protected Curve(Point inStart, Point inEnd)
        {
            Start = inStart;
            End = inEnd;
        }

        /// <summary>
        /// Gets the start.
        /// </summary>
        public Point Start { get; }

        /// <summary>
        /// Gets the end.
        /// </summary>
        public Point End { get; }
    }

    /// <summary>
    /// A line segment.
    /// </summary>
    public class Line : Curve
    {
        /// <summary>
        /// Initializes the segment from inStart to inEnd.
        /// </summary>
        public Line(Point inStart, Point inEnd)
            : base(inStart, inEnd)
        {
        }
    }

    /// <summary>
    /// A list of curves, such as a loop.
    /// </summary>
    public class CurveList : ZalsaNia.Kernel.SX.Collections.Generic.List<Curve>
    {
    }
}

namespace ZalsaNia.Kernel.G.D3.Surfaces
{
    /// <summary>
    /// A surface.
    /// </summary>
    public abstract class Surface
    {
    }

    /// <summary>
    /// A plane.
    /// </summary>
    public class Plane : Surface
    {
        /// <summary>
        /// Initializes the plane through inOrigin, square to inNormal.
        /// </summary>
        public Plane(Point inOrigin, Point inNormal)
        {
            Origin = inOrigin;
            Normal = inNormal;
        }

        /// <summary>
        /// Gets a point of the plane.
        /// </summary>
        public Point Origin { get; }

        /// <summary>
        /// Gets the normal vector.
        /// </summary>
        public Point Normal { get; }
    }

    /// <summary>
    /// A surface and the side it faces.
    /// </summary>
    public class OrientedSurface
    {
        /// <summary>
        /// Initializes the oriented surface.
        /// </summary>
        public OrientedSurface(Surface inSurface, bool inIsReversed)
        {
            Surface = inSurface;
            IsReversed = inIsReversed;
        }

        /// <summary>
        /// Gets the surface.
        /// </summary>
        public Surface Surface { get; }

        /// <summary>
        /// Gets whether the surface faces against its normal.
        /// </summary>
        public bool IsReversed { get; }
    }
}

namespace ZalsaNia.Kernel.G.D3.Shapes
{
    /// <summary>
    /// A face: a surface bounded by loops of curves.
    /// </summary>
    public class Face
    {
        internal Face(OrientedSurface inSurface, IReadOnlyList<CurveList> inLoops)
        {
            Surface = inSurface;
            Loops = inLoops;
        }

        /// <summary>
        /// Gets the surface.
        /// </summary>
        public OrientedSurface Surface { get; }

        /// <summary>
        /// Gets the loops.
        /// </summary>
        public IReadOnlyList<CurveList> Loops { get; }

        internal IEnumerable<(Point, Point)> Edges => Loops.SelectMany(loop => loop).Select(curve => Point.Edge(curve.Start, curve.End));

        internal static Face Triangle(Point inA, Point inB, Point inC)
        {
            Point u = new Point(inB.X - inA.X, inB.Y - inA.Y, inB.Z - inA.Z);
            Point v = new Point(inC.X - inA.X, inC.Y - inA.Y, inC.Z - inA.Z);
            Point normal = new Point(u.Y * v.Z - u.Z * v.Y, u.Z * v.X - u.X * v.Z, u.X * v.Y - u.Y * v.X);
            CurveList loop = new CurveList { new Line(inA, inB), new Line(inB, inC), new Line(inC, inA) };
            return new Face(new OrientedSurface(new Plane(inA, normal), false), new[] { loop });
        }
    }

    /// <summary>
    /// A body, sheet or solid, made of faces.
    /// </summary>
    public class Shape : Geometry
    {
        private static int lastLevelKey;

        internal Shape(IEnumerable<Face> inFaces)
        {
            Faces = inFaces.ToArray();
            LevelKey = System.Threading.Interlocked.Increment(ref lastLevelKey);
        }

        /// <summary>
        /// Gets the faces.
        /// </summary>
        public IReadOnlyList<Face> Faces { get; }

        /// <summary>
        /// Gets the key that tells this shape from the others of its operation.
        /// </summary>
        public int LevelKey { get; }
    }

    /// <summary>
    /// A list of shapes.
    /// </summary>
    public class ShapeList : ZalsaNia.Kernel.SX.Collections.Generic.List<Shape>
    {
        /// <summary>
        /// Removes the first shape and returns it.
        /// </summary>
        public Shape ExtractFirst()
        {
            Shape first = this[0];
            RemoveAt(0);
            return first;
        }
    }
}

namespace ZalsaNia.Kernel.G.D3.Shapes.Creations
{
    /// <summary>
    /// Makes a one-face sheet from a surface and the loops that bound it.
    /// </summary>
    public class TrimmedSheetMaker
    {
        private CurveList[] loops;

        /// <summary>
        /// Initializes the maker.
        /// </summary>
        public TrimmedSheetMaker(SX.Version inVersion)
        {
        }

        /// <summary>
        /// Gets or sets whether the sheet is made by the B-rep method.
        /// </summary>
        public bool UsesBRepMethod { get; set; }

        /// <summary>
        /// Gets or sets the surface.
        /// </summary>
        public OrientedSurface Surface { get; set; }

        /// <summary>
        /// Sets the loops, each a list of curves end to end.
        /// </summary>
        public void SetCurves(IList<CurveList> inLoops, IList<bool> inSenses)
        {
            loops = inLoops.ToArray();
        }

        /// <summary>
        /// Makes the sheet; throws when there is no surface or loop.
        /// </summary>
        public Geometry Make(Entity inEntity, ItemOperationKey inOperationKey)
        {
            if (Surface == null || loops == null || loops.Length == 0)
                throw new InvalidOperationException("A sheet needs a surface and a loop.");
            return new Shape(new[] { new Face(Surface, loops) });
        }
    }
}

namespace ZalsaNia.Kernel.G.D3.Shapes.FacetShapes
{
    /// <summary>
    /// Makes a faceted shape, a face per triangle. The stand-in has no mesh healer: the cleaning,
    /// face finding and hole filling options are kept and not applied.
    /// </summary>
    public class TrianglesFacetedShapeMaker
    {
        private readonly List<Face> faces = new List<Face>();

        /// <summary>
        /// Initializes the maker.
        /// </summary>
        public TrianglesFacetedShapeMaker(SX.Version inVersion)
        {
        }

        /// <summary>
        /// Gets or sets the distance under which points are one.
        /// </summary>
        public double DistancePrecision { get; set; }

        /// <summary>
        /// Gets or sets the angle under which faces are coplanar.
        /// </summary>
        public double PlanarAngularPrecision { get; set; }

        /// <summary>
        /// Gets or sets whether the mesh is cleaned.
        /// </summary>
        public bool CleansMesh { get; set; }

        /// <summary>
        /// Gets or sets the cleaning tolerance.
        /// </summary>
        public double CleanTolerance { get; set; }

        /// <summary>
        /// Gets or sets whether triangles are merged into faces.
        /// </summary>
        public bool FindFaces { get; set; }

        /// <summary>
        /// Gets or sets the angle for finding faces.
        /// </summary>
        public double AngularPrecision { get; set; }

        /// <summary>
        /// Gets or sets whether holes are filled.
        /// </summary>
        public bool FillsHoles { get; set; }

        /// <summary>
        /// Adds a triangle.
        /// </summary>
        public void AddTriangle(Point inA, Point inB, Point inC)
        {
            faces.Add(Face.Triangle(inA, inB, inC));
        }

        /// <summary>
        /// Makes the shape of the triangles added; throws when there is none.
        /// </summary>
        public Shape MakeShape(Entity inEntity, ItemOperationKey inOperationKey)
        {
            if (faces.Count == 0)
                throw new InvalidOperationException("A faceted shape needs a triangle.");
            return new Shape(faces);
        }
    }
}

namespace ZalsaNia.Kernel.G.D3.Shapes.Sew
{
    /// <summary>
    /// Sews sheets into bodies: faces that share an edge join one body.
    /// </summary>
    public class SheetsSewer
    {
        private readonly Shape target;

        /// <summary>
        /// Initializes the sewer with the shape that the tools are sewn to.
        /// </summary>
        public SheetsSewer(SX.Version inVersion, Shape inTarget)
        {
            target = inTarget;
        }

        /// <summary>
        /// Gets or sets whether bodies that touch no other may stay apart.
        /// </summary>
        public bool AllowDisjoin { get; set; }

        /// <summary>
        /// Gets or sets whether bodies apart from the target's come back as new shapes.
        /// </summary>
        public bool CreateNewBodies { get; set; }

        /// <summary>
        /// Gets or sets the shapes sewn to the target.
        /// </summary>
        public ShapeList Tools { get; set; }

        /// <summary>
        /// Gets or sets the body that holds the target.
        /// </summary>
        public Shape Shape { get; set; }

        /// <summary>
        /// Gets the other bodies, when disjoint bodies are allowed and come back as new shapes.
        /// </summary>
        public ShapeList NewShapes { get; } = new ShapeList();

        /// <summary>
        /// Gets the other bodies, when they do not come back as new shapes.
        /// </summary>
        public ShapeList UnsewnBodies { get; } = new ShapeList();

        /// <summary>
        /// Sews the target and the tools.
        /// </summary>
        public void Sew(ItemOperationKey inOperationKey)
        {
            Face[] faces = target.Faces.Concat(Tools.SelectMany(tool => tool.Faces)).ToArray();
            bool[] isSewn = new bool[faces.Length];
            List<List<Face>> bodies = new List<List<Face>>();
            for (int first = 0; first < faces.Length; first++)
            {
                if (isSewn[first])
                    continue;
                List<Face> body = new List<Face> { faces[first] };
                HashSet<(Point, Point)> edges = new HashSet<(Point, Point)>(faces[first].Edges);
                // Takes in the faces left that share an edge with the body, until none does.
                for (bool grows = true; grows; )
                {
                    grows = false;
                    for (int i = first + 1; i < faces.Length; i++)
                    {
                        if (!isSewn[i] && faces[i].Edges.Any(edges.Contains))
                        {
                            isSewn[i] = grows = true;
                            body.Add(faces[i]);
                            edges.UnionWith(faces[i].Edges);
                        }
                    }
                }
                bodies.Add(body);
            }
            NewShapes.Clear();
            UnsewnBodies.Clear();
            Shape = new Shape(bodies[0]);
            (AllowDisjoin && CreateNewBodies ? NewShapes : UnsewnBodies).AddRange(bodies.Skip(1).Select(body => new Shape(body)));
        }
    }
}

namespace ZalsaNia.Kernel.G.D3.Shapes.Polyhedrons
{
    /// <summary>
    /// A polyhedron, shown by its display.
    /// </summary>
    public class Polyhedron : Geometry
    {
        /// <summary>
        /// Initializes the polyhedron of an entity.
        /// </summary>
        public Polyhedron(Entity inOwner)
        {
        }

        /// <summary>
        /// Gets or sets the display.
        /// </summary>
        public GeneralDisplay Display { get; set; }
    }
}
