// Stand-in for the CAD host's graphics layer (ZalsaNia.Kernel.GR): the real one is the host's
// renderer, which is not on this machine. Displays hold their items and settings; the shape builder
// turns triangles into face and edge items and tells whether they close a volume.
using System.Collections.Generic;
using System.Linq;
using ZalsaNia.Kernel.DB.Entities;
using ZalsaNia.Kernel.G.D3;
using ZalsaNia.Kernel.GR.D3;
using ZalsaNia.Kernel.GR.Items;
using ZalsaNia.Kernel.SX.Drawing;

namespace ZalsaNia.Kernel.GR.Items
{
    /// <summary>
    /// How an item is copied.
    /// </summary>
    public enum CloneMethod
    {
        /// <summary>
        /// Shared parts are copied too.
        /// </summary>
        FollowShared
    }

    /// <summary>
    /// An item of a display.
    /// </summary>
    public abstract class DisplayItem
    {
        /// <summary>
        /// Copies the item.
        /// </summary>
        public abstract DisplayItem Clone(CloneMethod inMethod);
    }
}

namespace ZalsaNia.Kernel.GR.D3
{
    /// <summary>
    /// A face shown as triangles.
    /// </summary>
    public class FaceItem : DisplayItem
    {
        internal FaceItem(IEnumerable<Point> inTriangles)
        {
            Triangles = inTriangles.ToArray();
        }

        /// <summary>
        /// Gets the corners of the triangles, three a triangle.
        /// </summary>
        public IReadOnlyList<Point> Triangles { get; }

        /// <inheritdoc/>
        public override DisplayItem Clone(CloneMethod inMethod)
        {
            return new FaceItem(Triangles);
        }
    }

    /// <summary>
    /// An edge shown as a segment.
    /// </summary>
    public class EdgeItem : DisplayItem
    {
        internal EdgeItem(Point inStart, Point inEnd)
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

        /// <inheritdoc/>
        public override DisplayItem Clone(CloneMethod inMethod)
        {
            return new EdgeItem(Start, End);
        }
    }
}

namespace ZalsaNia.Kernel.GR.Displays
{
    /// <summary>
    /// A display: items with the settings they are shown with.
    /// </summary>
    public class GeneralDisplay
    {
        private readonly List<DisplayItem> items = new List<DisplayItem>();

        /// <summary>
        /// Initializes an empty display of inOwner, which may be null.
        /// </summary>
        public GeneralDisplay(Entity inOwner)
        {
        }

        /// <summary>
        /// Gets the items.
        /// </summary>
        public IReadOnlyList<DisplayItem> Items => items;

        /// <summary>
        /// Gets or sets the colour of items that have none.
        /// </summary>
        public Color DefaultColor { get; set; }

        /// <summary>
        /// Gets or sets the transparency of items that have none.
        /// </summary>
        public Transparency DefaultTransparency { get; set; }

        /// <summary>
        /// Gets or sets whether small features are left out when far.
        /// </summary>
        public bool IsSmallFeatureCulled { get; set; }

        /// <summary>
        /// Gets or sets whether filters may hide the display.
        /// </summary>
        public bool IsFilterable { get; set; }

        /// <summary>
        /// Gets or sets whether the display is drawn on the shape's coat.
        /// </summary>
        public bool IsOnShapeCoat { get; set; }

        /// <summary>
        /// Gets or sets whether the display may be cut.
        /// </summary>
        public bool IsCuttable { get; set; }

        /// <summary>
        /// Gets or sets whether back faces may be culled.
        /// </summary>
        public bool IsCullable { get; set; }

        /// <summary>
        /// Adds an item.
        /// </summary>
        public void Add(DisplayItem inItem)
        {
            items.Add(inItem);
        }
    }

    /// <summary>
    /// A display whose changes the host can roll back.
    /// </summary>
    public class RollbackableGeneralDisplay : GeneralDisplay
    {
        /// <summary>
        /// Initializes an empty display of inOwner.
        /// </summary>
        public RollbackableGeneralDisplay(Entity inOwner)
            : base(inOwner)
        {
        }
    }
}

namespace ZalsaNia.Kernel.GR.Algorithms
{
    /// <summary>
    /// Builds the display items of a triangle mesh.
    /// </summary>
    public class ShapeBuilder
    {
        private readonly List<Point> corners = new List<Point>();

        /// <summary>
        /// Initializes the builder.
        /// </summary>
        public ShapeBuilder(SX.Version inVersion)
        {
        }

        /// <summary>
        /// Gets or sets whether one face item holds all the triangles.
        /// </summary>
        public bool MakesOneFaceItem { get; set; }

        /// <summary>
        /// Gets or sets the angular precision.
        /// </summary>
        public double AngularPrecision { get; set; }

        /// <summary>
        /// Gets whether every edge of the last built mesh is shared by two of its triangles.
        /// </summary>
        public bool IsShapeClosed { get; private set; }

        /// <summary>
        /// Forgets the triangles.
        /// </summary>
        public void Clear()
        {
            corners.Clear();
            IsShapeClosed = false;
        }

        /// <summary>
        /// Adds a triangle.
        /// </summary>
        public void AddTriangle(Point inA, Point inB, Point inC)
        {
            corners.Add(inA);
            corners.Add(inB);
            corners.Add(inC);
        }

        /// <summary>
        /// Adds a face item per triangle, or one for all, and, when outEdges is given, an edge
        /// item per edge.
        /// </summary>
        public void BuildShape(ICollection<FaceItem> outFaces, ICollection<EdgeItem> outEdges)
        {
            Dictionary<(Point, Point), int> edgeUses = new Dictionary<(Point, Point), int>();
            for (int i = 0; i < corners.Count; i += 3)
            {
                if (!MakesOneFaceItem)
                    outFaces.Add(new FaceItem(corners.GetRange(i, 3)));
                for (int k = 0; k < 3; k++)
                {
                    (Point, Point) edge = Point.Edge(corners[i + k], corners[i + (k + 1) % 3]);
                    edgeUses[edge] = edgeUses.GetValueOrDefault(edge) + 1;
                }
            }
            if (MakesOneFaceItem && corners.Count > 0)
                outFaces.Add(new FaceItem(corners));
            foreach ((Point, Point) edge in edgeUses.Keys)
                outEdges?.Add(new EdgeItem(edge.Item1, edge.Item2));
            IsShapeClosed = edgeUses.Count > 0 && edgeUses.Values.All(uses => uses == 2);
        }
    }
}
