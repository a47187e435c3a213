/*
 * Builds a tree of Nodes from the elements of an RvtStream. The tree has a project root, an
 * optional site, one node per building level, and one leaf per visible element of a recognised
 * category; each leaf carries an IFC class name and triangle-mesh displays. The public MakeNodes
 * runs three steps in a fixed order: MakeRootNodes scans elements for topography and levels,
 * MakeLevelNodes turns the collected level extents into stacked elevation bands held in an extent
 * tree, and the private MakeNodes hangs each element under the level found for it. Element
 * geometry passes through the shared polyhedron buffers: GetGeometry fills them and MakeGeometry
 * turns them into displays through the ShapeBuilder.
 */
using System;
using ZalsaNia.Cad.Interop.Kernel.TX.Tools;
using ZalsaNia.Cad.Interop.Revit.XK.Teigha;
using ZalsaNia.Kernel.G.D3;
using ZalsaNia.Kernel.G.D3.Generic;
using ZalsaNia.Kernel.GR.Algorithms;
using ZalsaNia.Kernel.GR.D3;
using ZalsaNia.Kernel.GR.Displays;
using ZalsaNia.Kernel.GR.Items;
using ZalsaNia.Kernel.SX.Collections.Generic;
using ZalsaNia.Kernel.SX.Drawing;
using ZalsaNia.Kernel.TX.Properties;

namespace ZalsaNia.Cad.Interop.Revit.DB.Documents
{
	internal class RvtTree
	{
		/// <summary>
		/// Level name shared by every level element that carries the same text. Definitions are
		/// kept sorted by Name so AddLevel can binary-search them.
		/// </summary>
		private class LevelDefinition : IComparable<LevelDefinition>
		{
			private int eltIndex;

			private string name;

			/// <summary>
			/// Starts at 0 and is overwritten in MakeLevelNodes with the element index of the
			/// lowest extent that uses this definition; that index becomes the key of the level's
			/// Node.
			/// </summary>
			public int EltIndex
			{
				get
				{
					return eltIndex;
				}
				set
				{
					eltIndex = value;
				}
			}

			public string Name
			{
				get
				{
					return name;
				}
			}

			public LevelDefinition(string inName)
			{
				eltIndex = 0;
				name = inName;
			}

			/// <summary>
			/// Uses culture-sensitive string.Compare; levelDefinitions must stay sorted by this
			/// same ordering for BinarySearch to find existing names.
			/// </summary>
			public int CompareTo(LevelDefinition other)
			{
				return string.Compare(name, other.name);
			}
		}

		/// <summary>
		/// One level element's plan area plus the vertical band it owns. The band starts as [ZMin,
		/// double.MaxValue] and is later trimmed by MakeLevelNodes against the levels stacked above
		/// and below it.
		/// </summary>
		private class LevelExtent : IComparable<LevelExtent>
		{
			private LevelDefinition definition;

			private int eltIndex;

			private ZalsaNia.Kernel.G.D2.Extent areaExtent;

			private ZalsaNia.Kernel.G.D1.Extent elevationExtent;

			public LevelDefinition Definition => definition;

			public int EltIndex => eltIndex;

			public ZalsaNia.Kernel.G.D2.Extent AreaExtent => areaExtent;

			public ZalsaNia.Kernel.G.D1.Extent ElevationExtent
			{
				get
				{
					return elevationExtent;
				}
				set
				{
					elevationExtent = value;
				}
			}

			/// <summary>
			/// Orders by the bottom of the elevation band with a 1E-08 tolerance. For example,
			/// bottoms 3.0 and 3.000000005 compare as 0, while 3.0 and 3.1 give -1, so levels at
			/// practically the same height count as equal.
			/// </summary>
			public int CompareTo(LevelExtent other)
			{
				double min = elevationExtent.Min;
				double min2 = other.elevationExtent.Min;
				if (min <= min2 - 1E-08)
				{
					return -1;
				}
				if (min >= min2 + 1E-08)
				{
					return 1;
				}
				return 0;
			}

			public LevelExtent(LevelDefinition inDefinition, int inEltIndex, Extent inExtent)
			{
				definition = inDefinition;
				eltIndex = inEltIndex;
				// Keeps only the XY footprint of the element extent for the overlap tests between
				// levels.
				areaExtent = new ZalsaNia.Kernel.G.D2.Extent(inExtent.XExtent, inExtent.YExtent);
				// The top is left open at double.MaxValue until a higher overlapping level is
				// found.
				elevationExtent = new ZalsaNia.Kernel.G.D1.Extent(inExtent.ZMin, double.MaxValue);
			}
		}

		/// <summary>
		/// Tree entry exposed to callers: element index, display name, IFC class name, child nodes
		/// and the displays built from the element's triangles.
		/// </summary>
		public class Node
		{
			private int eltIndex;

			private string name;

			private string ifcClassName;

			private bool isSelected;

			private List<GeneralDisplay> displays;

			private List<Node> children;

			public int ElementIndex => eltIndex;

			public string Name => name;

			public string IfcClassName => ifcClassName;

			public System.Collections.Generic.IList<Node> Children => children;

			public System.Collections.Generic.IList<GeneralDisplay> Displays => displays;

			public bool IsSelected
			{
				get
				{
					return isSelected;
				}
				set
				{
					isSelected = value;
				}
			}

			internal Node(int inEltIndex, string inName, string inIfcClassName)
			{
				eltIndex = inEltIndex;
				name = inName;
				ifcClassName = inIfcClassName;
				// New nodes start selected.
				isSelected = true;
				displays = new List<GeneralDisplay>();
				children = new List<Node>();
			}
		}

		private string projectName;

		private RvtStream rvtStream;

		private ShapeBuilder shapeBuilder;

		private Node projectNode;

		private Node siteNode;

		private Node buildingNode;

		private Node levelsParentNode;

		/// <summary>
		/// Maps element index to level Node. Several indices can share one Node when level elements
		/// share a name, and levels with an empty extent are stored here directly.
		/// </summary>
		private System.Collections.Generic.Dictionary<int, Node> levelNodes;

		private List<LevelDefinition> levelDefinitions;

		/// <summary>
		/// Kept sorted ascending by elevation bottom, so a larger position means a higher or equal
		/// level; GetLevelNode relies on this.
		/// </summary>
		private List<LevelExtent> levelExtents;

		/// <summary>
		/// Built by MakeLevelNodes and stays null when no level had an extent. Each stored value is
		/// a position in levelExtents, not an element index.
		/// </summary>
		private ExtentTree<int> levelExtentTree;

		/// <summary>
		/// Scratch buffers that GetGeometry fills for one element at a time and MakeGeometry reads;
		/// triangles hold vertex indices in groups of three.
		/// </summary>
		private List<RvtShellDescriptor> polyhedronsDescs;

		private List<int> polyhedronsTriangles;

		private List<Point> polyhedronsVertices;

		private List<FaceItem> faceItems;

		private List<EdgeItem> edgeItems;

		private System.Collections.Generic.Dictionary<string, Property> properties;

		/// <summary>
		/// Records a level element. Levels without an extent get a Node straight away. All other
		/// levels are merged by name into a shared definition and get an extent inserted in
		/// elevation order.
		/// </summary>
		private void AddLevel(int inEltIndex, string inName, Extent inExtent)
		{
			// Element index 0 is the project node's index, and an unnamed level cannot be
			// labelled, so both are dropped.
			if (inEltIndex == 0 || string.IsNullOrEmpty(inName))
			{
				return;
			}
			// With no geometry to place it, such a level cannot take part in extent matching and
			// can only be reached through level-id properties.
			if (inExtent.IsEmpty)
			{
				levelNodes.Add(inEltIndex, new Node(inEltIndex, inName, "IfcBuildingStorey"));
				return;
			}
			LevelDefinition levelDefinition = new LevelDefinition(inName);
			// A negative result is the bitwise complement of the insertion point, so ~num keeps
			// the list sorted when a new name is added; an existing name reuses its definition
			// object.
			int num = levelDefinitions.BinarySearch(levelDefinition);
			if (num < 0)
			{
				num = ~num;
				levelDefinitions.Insert(num, levelDefinition);
			}
			else
			{
				levelDefinition = levelDefinitions[num];
			}
			LevelExtent item = new LevelExtent(levelDefinition, inEltIndex, inExtent);
			// Extents are never merged. When elevations are equal, the new item goes in at the
			// found position, which places it before the equal entry.
			num = levelExtents.BinarySearch(item);
			if (num < 0)
			{
				num = ~num;
			}
			levelExtents.Insert(num, item);
		}

		/// <summary>
		/// Trims each level's band to the levels above and below it, builds one Node per level
		/// name, and loads the bands into an extent tree for the spatial lookup in GetLevelNode. It
		/// must run after MakeRootNodes, which fills levelExtents and sets levelsParentNode.
		/// </summary>
		private void MakeLevelNodes()
		{
			// Levels gathered without extents are attached first, so they appear before the
			// extent-based levels among the parent's children.
			if (levelsParentNode != null)
			{
				foreach (Node value in levelNodes.Values)
				{
					levelsParentNode.Children.Add(value);
				}
			}
			if (levelExtents.Count <= 0)
			{
				return;
			}
			checked
			{
				// For each level, the first strictly higher level whose footprint overlaps it caps
				// its top. Levels at an equal elevation are skipped because CompareTo returns 0.
				for (int num = 0; num < levelExtents.Count - 1; num++)
				{
					for (int i = num + 1; i < levelExtents.Count; i++)
					{
						if (levelExtents[num].CompareTo(levelExtents[i]) < 0 && levelExtents[num].AreaExtent.Intersects(levelExtents[i].AreaExtent))
						{
							// Example: overlapping levels with bottoms 0, 3 and 6 end up as bands
							// [0,3], [3,6] and [6,MaxValue].
							levelExtents[num].ElevationExtent = new ZalsaNia.Kernel.G.D1.Extent(levelExtents[num].ElevationExtent.Min, levelExtents[i].ElevationExtent.Min);
							break;
						}
					}
				}
				// Walks downward so that, for each definition, the last EltIndex written belongs
				// to the lowest extent using it.
				for (int num2 = levelExtents.Count - 1; num2 >= 0; num2--)
				{
					bool flag = false;
					for (int num = num2 - 1; num >= 0; num--)
					{
						if (levelExtents[num].CompareTo(levelExtents[num2]) < 0 && levelExtents[num].AreaExtent.Intersects(levelExtents[num2].AreaExtent))
						{
							flag = true;
							break;
						}
					}
					if (!flag)
					{
						// A level with no lower overlapping level gets its bottom opened to
						// double.MinValue, so elements below the lowest level still fall into it.
						levelExtents[num2].ElevationExtent = new ZalsaNia.Kernel.G.D1.Extent(double.MinValue, levelExtents[num2].ElevationExtent.Max);
					}
					levelExtents[num2].Definition.EltIndex = levelExtents[num2].EltIndex;
				}
				// One Node is made per distinct level name and keyed by the definition's EltIndex.
				// Each other extent using that definition is added as an extra key pointing to the
				// same Node.
				levelExtentTree = new ExtentTree<int>();
				for (int j = 0; j < levelExtents.Count; j++)
				{
					LevelExtent levelExtent = levelExtents[j];
					int eltIndex = levelExtent.Definition.EltIndex;
					Node levelNode;
					if (!levelNodes.TryGetValue(eltIndex, out levelNode))
					{
						levelNode = new Node(eltIndex, levelExtent.Definition.Name, "IfcBuildingStorey");
						levelNodes.Add(eltIndex, levelNode);
						if (levelsParentNode != null)
						{
							levelsParentNode.Children.Add(levelNode);
						}
					}
					if (levelExtent.EltIndex != eltIndex)
					{
						levelNodes.Add(levelExtent.EltIndex, levelNode);
					}
					Extent extent = new Extent(levelExtent.AreaExtent.XExtent, levelExtent.AreaExtent.YExtent, levelExtent.ElevationExtent);
					// The tree stores j, the position in levelExtents, so a hit can be mapped back
					// to its definition.
					levelExtentTree.InsertExtent(extent, j);
				}
			}
		}

		/// <summary>
		/// Finds the property holding an element's level id by trying AssocLevelId, LevelStartId,
		/// BottomId and BaseLevelId in turn, each under the optional dotted prefix. If all four are
		/// missing or zero, it follows StairsId or HostCompId by recursing with that name as the
		/// prefix, for example reading StairsId.AssocLevelId. After that it moves on to the owner
		/// element with the same prefix.
		/// </summary>
		private ZalsaNia.Kernel.TX.Properties.IntegerProperty GetLevel(int inEltIndex, string inPrefix)
		{
			string text;
			if (string.IsNullOrEmpty(inPrefix))
			{
				text = string.Empty;
			}
			else
			{
				text = inPrefix + ".";
			}
			ZalsaNia.Kernel.TX.Properties.IntegerProperty integerProperty = rvtStream.GetProperty(inEltIndex, text + "AssocLevelId") as ZalsaNia.Kernel.TX.Properties.IntegerProperty;
			// A property that exists but holds 0 is treated the same as a missing one.
			if (integerProperty == null || integerProperty.Value == 0)
			{
				integerProperty = (rvtStream.GetProperty(inEltIndex, text + "LevelStartId") as ZalsaNia.Kernel.TX.Properties.IntegerProperty);
				if (integerProperty == null || integerProperty.Value == 0)
				{
					integerProperty = (rvtStream.GetProperty(inEltIndex, text + "BottomId") as ZalsaNia.Kernel.TX.Properties.IntegerProperty);
					if (integerProperty == null || integerProperty.Value == 0)
					{
						integerProperty = (rvtStream.GetProperty(inEltIndex, text + "BaseLevelId") as ZalsaNia.Kernel.TX.Properties.IntegerProperty);
						if (integerProperty == null || integerProperty.Value == 0)
						{
							// The nested name becomes the new prefix, so on recursion the lookups
							// read names such as StairsId.BottomId on the same element.
							string text2 = text + "StairsId";
							integerProperty = (rvtStream.GetProperty(inEltIndex, text2) as ZalsaNia.Kernel.TX.Properties.IntegerProperty);
							if (integerProperty != null && integerProperty.Value != 0)
							{
								return GetLevel(inEltIndex, text2);
							}
							text2 = text + "HostCompId";
							integerProperty = (rvtStream.GetProperty(inEltIndex, text2) as ZalsaNia.Kernel.TX.Properties.IntegerProperty);
							if (integerProperty != null && integerProperty.Value != 0)
							{
								return GetLevel(inEltIndex, text2);
							}
							// An owner index of 0 ends the search.
							int owner = rvtStream.GetOwner(inEltIndex);
							if (owner != 0)
							{
								return GetLevel(owner, inPrefix);
							}
						}
					}
				}
			}
			// When every lookup fails, the last property tried is returned; it may be null or hold
			// 0, and the caller treats both as no level.
			return integerProperty;
		}

		/// <summary>
		/// Reduces the level property to its id, giving 0 when none was found.
		/// </summary>
		private int GetLevel(int inEltIndex)
		{
			ZalsaNia.Kernel.TX.Properties.IntegerProperty level = GetLevel(inEltIndex, null);
			if (!(level != null))
			{
				return 0;
			}
			return level.Value;
		}

		/// <summary>
		/// Chooses the Node an element goes under. An explicit level id is used first. Failing
		/// that, the element's extent is matched against the level bands, and if nothing matches,
		/// levelsParentNode is used, which can be null.
		/// </summary>
		private Node GetLevelNode(int inEltIndex)
		{
			int num = GetLevel(inEltIndex);
			if (num == 0 && levelExtentTree != null)
			{
				Extent extent = rvtStream.GetExtent(inEltIndex);
				if (!extent.IsEmpty)
				{
					List<int> list = new List<int>();
					levelExtentTree.GetIntersection(extent, list);
					// Keeps the largest matching position. Because levelExtents is sorted by
					// elevation, this picks the highest band the element's extent touches; for
					// example, a wall crossing bands 0 and 1 goes to band 1.
					int num2 = -1;
					foreach (int item in list)
					{
						if (item > num2)
						{
							num2 = item;
						}
					}
					if (num2 > -1)
					{
						// Maps the band to its shared definition so that extents with the same
						// level name resolve to one Node.
						num = levelExtents[num2].Definition.EltIndex;
					}
				}
			}
			Node value;
			// Ids that have no Node, such as a level element with an empty name, also fall back to
			// the parent node.
			if (!levelNodes.TryGetValue(num, out value))
			{
				value = levelsParentNode;
			}
			return value;
		}

		internal RvtTree(string inProjectName, RvtStream inRvtStream, ShapeBuilder inShapeBuilder)
		{
			projectName = inProjectName;
			rvtStream = inRvtStream;
			shapeBuilder = inShapeBuilder;
			levelsParentNode = null;
			projectNode = siteNode = buildingNode = null;
			levelNodes = new System.Collections.Generic.Dictionary<int, Node>();
			levelDefinitions = new List<LevelDefinition>();
			levelExtents = new List<LevelExtent>();
			levelExtentTree = null;
			properties = new System.Collections.Generic.Dictionary<string, Property>();
			polyhedronsDescs = new List<RvtShellDescriptor>();
			polyhedronsTriangles = new List<int>();
			polyhedronsVertices = new List<Point>();
			if (shapeBuilder != null)
			{
				faceItems = new List<FaceItem>();
				// When the builder merges everything into one face item, no edge list is kept, and
				// the later edgeItems?.Clear() and null checks skip edges.
				edgeItems = (shapeBuilder.MakesOneFaceItem ? null : new List<EdgeItem>());
			}
			else
			{
				faceItems = null;
				edgeItems = null;
			}
		}

		/// <summary>
		/// Turns the polyhedron buffers into displays on inNode, one GeneralDisplay per descriptor
		/// whose shape builds. It does nothing without a shape builder or without at least one
		/// descriptor, three triangle indices and three vertices.
		/// </summary>
		private void MakeGeometry(Node inNode)
		{
			if (shapeBuilder == null || polyhedronsDescs.Count < 1 || polyhedronsTriangles.Count < 3 || polyhedronsVertices.Count < 3)
			{
				return;
			}
			checked
			{
				int num = 0;
				// The triangle cursor is not reset between descriptors, so each descriptor's
				// FacesCount is read as an exclusive end position in polyhedronsTriangles. For
				// example, values 6 and 12 give triangles 0–5 to the first shape and 6–11 to the
				// second.
				int num2 = 0;
				while (num < polyhedronsDescs.Count)
				{
					// The builder and the item lists are reused for every shape, so they are
					// cleared before each one to avoid carrying over the previous shape.
					shapeBuilder.Clear();
					faceItems.Clear();
					edgeItems?.Clear();
					while (num2 < polyhedronsDescs[num].FacesCount)
					{
						shapeBuilder.AddTriangle(polyhedronsVertices[polyhedronsTriangles[num2]], polyhedronsVertices[polyhedronsTriangles[num2 + 1]], polyhedronsVertices[polyhedronsTriangles[num2 + 2]]);
						num2 += 3;
					}
					try
					{
						shapeBuilder.BuildShape(faceItems, edgeItems);
					}
					catch
					{
						// A shape that fails to build is dropped by emptying its face list, which
						// skips the display below while the loop carries on with the next
						// descriptor.
						faceItems.Clear();
					}
					if (faceItems.Count > 0)
					{
						GeneralDisplay generalDisplay = new GeneralDisplay(null);
						foreach (FaceItem faceItem in faceItems)
						{
							generalDisplay.Add(faceItem);
						}
						if (edgeItems != null)
						{
							foreach (EdgeItem edgeItem in edgeItems)
							{
								generalDisplay.Add(edgeItem);
							}
						}
						generalDisplay.DefaultColor = polyhedronsDescs[num].Color;
						generalDisplay.DefaultTransparency = polyhedronsDescs[num].Transparency;
						generalDisplay.IsSmallFeatureCulled = true;
						generalDisplay.IsFilterable = true;
						generalDisplay.IsOnShapeCoat = true;
						generalDisplay.IsCuttable = true;
						// Culling is allowed only for shapes the builder reports as closed.
						generalDisplay.IsCullable = shapeBuilder.IsShapeClosed;
						inNode.Displays.Add(generalDisplay);
					}
					num++;
				}
			}
		}

		/// <summary>
		/// Builds a white, semi-transparent placeholder display from the element's bounding extent.
		/// It uses the same shared builder and item lists as MakeGeometry.
		/// </summary>
		private void MakeExtentGeometry(Node inNode)
		{
			Extent extent = rvtStream.GetExtent(inNode.ElementIndex);
			if (extent.IsEmpty)
			{
				return;
			}
			shapeBuilder.Clear();
			faceItems.Clear();
			edgeItems?.Clear();
			Point corner = extent.GetCorner(Extent.Corners.Xmax_Ymin_Zmin);
			Point corner2 = extent.GetCorner(Extent.Corners.Xmax_Ymax_Zmin);
			Point corner3 = extent.GetCorner(Extent.Corners.Xmin_Ymax_Zmin);
			Point corner4 = extent.GetCorner(Extent.Corners.Xmin_Ymax_Zmax);
			Point corner5 = extent.GetCorner(Extent.Corners.Xmin_Ymin_Zmax);
			Point corner6 = extent.GetCorner(Extent.Corners.Xmax_Ymin_Zmax);
			// A span counts as non-zero only above 1E-07, so an extent that is flat along one axis
			// is drawn as a single rectangle.
			bool flag = extent.XSpan > 1E-07;
			bool flag2 = extent.YSpan > 1E-07;
			bool flag3 = extent.ZSpan > 1E-07;
			// Six triangles fan from the Min corner over the three faces that touch it, and six
			// fan from the Max corner over the opposite three faces, closing the box.
			if (flag && flag2 && flag3)
			{
				shapeBuilder.AddTriangle(extent.Min, corner, corner6);
				shapeBuilder.AddTriangle(extent.Min, corner6, corner5);
				shapeBuilder.AddTriangle(extent.Min, corner5, corner4);
				shapeBuilder.AddTriangle(extent.Min, corner4, corner3);
				shapeBuilder.AddTriangle(extent.Min, corner3, corner2);
				shapeBuilder.AddTriangle(extent.Min, corner2, corner);
				shapeBuilder.AddTriangle(extent.Max, corner6, corner);
				shapeBuilder.AddTriangle(extent.Max, corner, corner2);
				shapeBuilder.AddTriangle(extent.Max, corner2, corner3);
				shapeBuilder.AddTriangle(extent.Max, corner3, corner4);
				shapeBuilder.AddTriangle(extent.Max, corner4, corner5);
				shapeBuilder.AddTriangle(extent.Max, corner5, corner6);
			}
			else if (flag && flag2)
			{
				// Flat along Z: only the bottom (Z min) rectangle is emitted. The next two
				// branches do the same for the X min and Y min faces. With fewer than two non-zero
				// spans, no triangles are added.
				shapeBuilder.AddTriangle(extent.Min, corner3, corner2);
				shapeBuilder.AddTriangle(extent.Min, corner2, corner);
			}
			else if (flag2 && flag3)
			{
				shapeBuilder.AddTriangle(extent.Min, corner5, corner4);
				shapeBuilder.AddTriangle(extent.Min, corner4, corner3);
			}
			else if (flag3 && flag)
			{
				shapeBuilder.AddTriangle(extent.Min, corner, corner6);
				shapeBuilder.AddTriangle(extent.Min, corner6, corner5);
			}
			try
			{
				shapeBuilder.BuildShape(faceItems, edgeItems);
			}
			catch
			{
				faceItems.Clear();
			}
			if (faceItems.Count > 0)
			{
				GeneralDisplay generalDisplay = new GeneralDisplay(null);
				foreach (FaceItem faceItem in faceItems)
				{
					generalDisplay.Add(faceItem);
				}
				if (edgeItems != null)
				{
					foreach (EdgeItem edgeItem in edgeItems)
					{
						generalDisplay.Add(edgeItem);
					}
				}
				generalDisplay.DefaultColor = Color.White;
				generalDisplay.DefaultTransparency = Transparency.SemiTransparent;
				generalDisplay.IsSmallFeatureCulled = true;
				generalDisplay.IsFilterable = true;
				generalDisplay.IsOnShapeCoat = true;
				generalDisplay.IsCuttable = true;
				// Treated as closed only when exactly 12 face items come back from the builder.
				generalDisplay.IsCullable = (faceItems.Count == 12);
				inNode.Displays.Add(generalDisplay);
			}
		}

		/// <summary>
		/// Creates the project node, collects topography into one site node and levels into the
		/// level lists, then links site, building and project and chooses levelsParentNode. Returns
		/// the top node of that chain.
		/// </summary>
		private Node MakeRootNodes()
		{
			projectNode = new Node(0, projectName, null);
			for (int i = 1; i <= rvtStream.GetElementCount(); i = checked(i + 1))
			{
				string category = rvtStream.GetCategory(i);
				if (category == "OST_Topography")
				{
					// The first topography element gives the site its index; the geometry of each
					// later visible topography element is added to the same node.
					if (siteNode == null)
					{
						siteNode = new Node(i, "Site", "IfcSite");
					}
					if (siteNode != null && rvtStream.IsVisible(i))
					{
						GetGeometry(i);
						MakeGeometry(siteNode);
					}
				}
				else if (category == "OST_Levels")
				{
					// A level is registered only when it has a non-empty Text property, which
					// becomes the level's name.
					ZalsaNia.Kernel.TX.Properties.TextProperty textProperty = rvtStream.GetProperty(i, "Text") as ZalsaNia.Kernel.TX.Properties.TextProperty;
					if (textProperty != null && !string.IsNullOrEmpty(textProperty.Value))
					{
						AddLevel(i, textProperty.Value, rvtStream.GetExtent(i));
					}
				}
			}
			if (siteNode == null)
			{
				if (projectNode != null && buildingNode != null)
				{
					projectNode.Children.Add(buildingNode);
				}
			}
			else
			{
				projectNode?.Children.Add(siteNode);
				if (buildingNode != null)
				{
					siteNode.Children.Add(buildingNode);
				}
			}
			// Levels go under the building if there is one, else under the site, else under the
			// project.
			levelsParentNode = ((!(buildingNode != null)) ? ((siteNode == null) ? projectNode : siteNode) : buildingNode);
			return (projectNode != null) ? projectNode : ((siteNode == null) ? buildingNode : siteNode);
		}

		/// <summary>
		/// Builds a display name from the family name and the partition name. Both present gives
		/// "family - partition", for example "Door - Single"; one present gives that one alone;
		/// neither gives null.
		/// </summary>
		private string GetFamiliyInstanceName(int inEltIndex)
		{
			string text = null;
			if (rvtStream.GetProperty(inEltIndex, "MasterSymbolId.FamilyId.Name") is ZalsaNia.Kernel.TX.Properties.TextProperty textProperty)
			{
				text = textProperty.Value;
			}
			string text2;
			if (rvtStream.GetProperty(inEltIndex, "MasterSymbolId.PartitionSurrogateId.Name") is ZalsaNia.Kernel.TX.Properties.TextProperty textProperty2)
			{
				text2 = textProperty2.Value;
			}
			else
			{
				text2 = null;
			}
			if (string.IsNullOrEmpty(text))
			{
				text = text2;
			}
			else if (!string.IsNullOrEmpty(text2))
			{
				text = $"{text} - {text2}";
			}
			return text;
		}

		/// <summary>
		/// Fills the shared buffers for one element and reports whether they meet the same minimum
		/// that MakeGeometry requires before building anything.
		/// </summary>
		private bool GetGeometry(int inEltIndex)
		{
			rvtStream.GetGeometry(inEltIndex, polyhedronsDescs, polyhedronsTriangles, polyhedronsVertices);
			return polyhedronsDescs.Count > 0 && polyhedronsTriangles.Count > 2 && polyhedronsVertices.Count > 2;
		}

		/// <summary>
		/// Walks every element, skips hidden ones and those whose category is not listed, and for
		/// each listed category creates a named Node with an IFC class under the element's level
		/// node. An element is dropped when it has no level node, no usable geometry or no name.
		/// </summary>
		private void MakeNodes(StackedProgressDisplayer inProgress)
		{
			if (inProgress != null)
			{
				// Progress is sized for all elements, hidden ones included.
				inProgress.NewProgression(rvtStream.GetElementCount());
			}
			checked
			{
				for (int i = 1; i <= rvtStream.GetElementCount(); i++)
				{
					// Hidden elements still advance progress so the count reaches the total given
					// to NewProgression.
					if (!rvtStream.IsVisible(i))
					{
						inProgress?.UpdateProgress();
						continue;
					}
					string category = rvtStream.GetCategory(i);
					// Every branch follows the same order: find the level node first, so that
					// geometry is read only for elements that can be placed, then build a name,
					// then create and fill the node.
					if (category == "OST_CableTray")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							// When there is no family name, some categories fall back to a
							// type-name property specific to their category.
							if (string.IsNullOrEmpty(familiyInstanceName))
							{
								ZalsaNia.Kernel.TX.Properties.TextProperty textProperty = rvtStream.GetProperty(i, "TypeId.SymbolInfo.Name") as ZalsaNia.Kernel.TX.Properties.TextProperty;
								if (textProperty != null)
								{
									familiyInstanceName = textProperty.Value;
								}
							}
							// Elements without any name are left out of the tree even when they
							// have geometry.
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node = new Node(i, familiyInstanceName, "IfcFlowSegment");
								MakeGeometry(node);
								levelNode.Children.Add(node);
							}
						}
					}
					else if (category == "OST_CableTrayFitting" || category == "OST_DuctFitting")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node2 = new Node(i, familiyInstanceName, "IfcFlowFitting");
								MakeGeometry(node2);
								levelNode.Children.Add(node2);
							}
						}
					}
					else if (category == "OST_LightingFixtures" || category == "OST_PlumbingFixtures" || category == "OST_DataDevices" || category == "OST_TelephoneDevices")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node3 = new Node(i, familiyInstanceName, "IfcFlowTerminal");
								MakeGeometry(node3);
								levelNode.Children.Add(node3);
							}
						}
					}
					else if (category == "OST_Ceilings")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (string.IsNullOrEmpty(familiyInstanceName))
							{
								if (rvtStream.GetProperty(i, "CeilingAttrId.SymbolInfo.Name") is ZalsaNia.Kernel.TX.Properties.TextProperty textProperty2)
								{
									familiyInstanceName = textProperty2.Value;
								}
							}
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node4 = new Node(i, familiyInstanceName, "IfcCovering");
								MakeGeometry(node4);
								levelNode.Children.Add(node4);
							}
						}
					}
					else if (category == "OST_CurtainWallMullions")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node5 = new Node(i, familiyInstanceName, "IfcMember");
								MakeGeometry(node5);
								levelNode.Children.Add(node5);
							}
						}
					}
					else if (category == "OST_CurtainWallPanels")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node6 = new Node(i, familiyInstanceName, "IfcPlate");
								MakeGeometry(node6);
								levelNode.Children.Add(node6);
							}
						}
					}
					else if (category == "OST_Doors")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node7 = new Node(i, familiyInstanceName, "IfcDoor");
								MakeGeometry(node7);
								levelNode.Children.Add(node7);
							}
						}
					}
					else if (category == "OST_DuctInsulations" || category == "OST_DuctLinings" || category == "OST_PipeInsulations")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (string.IsNullOrEmpty(familiyInstanceName))
							{
								ZalsaNia.Kernel.TX.Properties.TextProperty textProperty3 = rvtStream.GetProperty(i, "TypeId.SymbolInfo.Name") as ZalsaNia.Kernel.TX.Properties.TextProperty;
								if (textProperty3 != null)
								{
									familiyInstanceName = textProperty3.Value;
								}
							}
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node8 = new Node(i, familiyInstanceName, "IfcCovering");
								MakeGeometry(node8);
								levelNode.Children.Add(node8);
							}
						}
					}
					else if (category == "OST_FireAlarmDevices")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node9 = new Node(i, familiyInstanceName, "IfcDistributionControlElement");
								MakeGeometry(node9);
								levelNode.Children.Add(node9);
							}
						}
					}
					else if (category == "OST_Floors")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (string.IsNullOrEmpty(familiyInstanceName))
							{
								if (rvtStream.GetProperty(i, "FloorAttrId.SymbolInfo.Name") is ZalsaNia.Kernel.TX.Properties.TextProperty textProperty4)
								{
									familiyInstanceName = textProperty4.Value;
								}
							}
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node10 = new Node(i, familiyInstanceName, "IfcSlab");
								MakeGeometry(node10);
								levelNode.Children.Add(node10);
							}
						}
					}
					else if (category == "OST_Furniture")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node11 = new Node(i, familiyInstanceName, "IfcFurnishingElement");
								MakeGeometry(node11);
								levelNode.Children.Add(node11);
							}
						}
					}
					else if (category == "OST_GenericModel" || category == "OST_DetailComponents")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (string.IsNullOrEmpty(familiyInstanceName))
							{
								ZalsaNia.Kernel.TX.Properties.TextProperty textProperty5 = rvtStream.GetProperty(i, "AttrId.SymbolInfo.Name") as ZalsaNia.Kernel.TX.Properties.TextProperty;
								if (textProperty5 != null)
								{
									familiyInstanceName = textProperty5.Value;
								}
							}
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node12 = new Node(i, familiyInstanceName, "IfcBuildingElementProxy");
								MakeGeometry(node12);
								levelNode.Children.Add(node12);
							}
						}
					}
					else if (category == "OST_PipeAccessory")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node13 = new Node(i, familiyInstanceName, "IfcFlowController");
								MakeGeometry(node13);
								levelNode.Children.Add(node13);
							}
						}
					}
					else if (category == "OST_Roofs")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (string.IsNullOrEmpty(familiyInstanceName))
							{
								if (rvtStream.GetProperty(i, "RoofAttrId.SymbolInfo.Name") is ZalsaNia.Kernel.TX.Properties.TextProperty textProperty6)
								{
									familiyInstanceName = textProperty6.Value;
								}
							}
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node14 = new Node(i, familiyInstanceName, "IfcSlab");
								MakeGeometry(node14);
								levelNode.Children.Add(node14);
							}
						}
					}
					else if (category == "OST_Ramps")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (string.IsNullOrEmpty(familiyInstanceName))
							{
								if (rvtStream.GetProperty(i, "RampAttrId.SymbolInfo.Name") is ZalsaNia.Kernel.TX.Properties.TextProperty textProperty7)
								{
									familiyInstanceName = textProperty7.Value;
								}
							}
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node15 = new Node(i, familiyInstanceName, "IfcRampFlight");
								MakeGeometry(node15);
								levelNode.Children.Add(node15);
							}
						}
					}
					else if (category == "OST_Stairs")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (string.IsNullOrEmpty(familiyInstanceName))
							{
								ZalsaNia.Kernel.TX.Properties.TextProperty textProperty8 = rvtStream.GetProperty(i, "TypeId.SymbolInfo.Name") as ZalsaNia.Kernel.TX.Properties.TextProperty;
								if (textProperty8 != null)
								{
									familiyInstanceName = textProperty8.Value;
								}
							}
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node16 = new Node(i, familiyInstanceName, "IfcStair");
								MakeGeometry(node16);
								levelNode.Children.Add(node16);
							}
						}
					}
					else if (category == "OST_StairsLandings")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (string.IsNullOrEmpty(familiyInstanceName))
							{
								ZalsaNia.Kernel.TX.Properties.TextProperty textProperty9 = rvtStream.GetProperty(i, "StairsId.TypeId.SymbolInfo.Name") as ZalsaNia.Kernel.TX.Properties.TextProperty;
								if (textProperty9 != null)
								{
									familiyInstanceName = textProperty9.Value;
								}
							}
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node17 = new Node(i, familiyInstanceName, "IfcSlab");
								MakeGeometry(node17);
								levelNode.Children.Add(node17);
							}
						}
					}
					else if (category == "OST_StairsRailing")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (string.IsNullOrEmpty(familiyInstanceName))
							{
								ZalsaNia.Kernel.TX.Properties.TextProperty textProperty10 = rvtStream.GetProperty(i, "StairsRailingAttrId.SymbolInfo.Name") as ZalsaNia.Kernel.TX.Properties.TextProperty;
								if (textProperty10 != null)
								{
									familiyInstanceName = textProperty10.Value;
								}
							}
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node18 = new Node(i, familiyInstanceName, "IfcRailing");
								MakeGeometry(node18);
								levelNode.Children.Add(node18);
							}
						}
					}
					else if (category == "OST_StairsRuns")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (string.IsNullOrEmpty(familiyInstanceName))
							{
								ZalsaNia.Kernel.TX.Properties.TextProperty textProperty11 = rvtStream.GetProperty(i, "StairsId.TypeId.SymbolInfo.Name") as ZalsaNia.Kernel.TX.Properties.TextProperty;
								if (textProperty11 != null)
								{
									familiyInstanceName = textProperty11.Value;
								}
							}
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node19 = new Node(i, familiyInstanceName, "IfcStairFlight");
								MakeGeometry(node19);
								levelNode.Children.Add(node19);
							}
						}
					}
					else if (category == "OST_StairsStringerCarriage")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (string.IsNullOrEmpty(familiyInstanceName))
							{
								ZalsaNia.Kernel.TX.Properties.TextProperty textProperty12 = rvtStream.GetProperty(i, "TypeId.SymbolInfo.Name") as ZalsaNia.Kernel.TX.Properties.TextProperty;
								if (textProperty12 != null)
								{
									familiyInstanceName = textProperty12.Value;
								}
							}
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node20 = new Node(i, familiyInstanceName, "IfcMember");
								MakeGeometry(node20);
								levelNode.Children.Add(node20);
							}
						}
					}
					else if (category == "OST_StructuralColumns")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node21 = new Node(i, familiyInstanceName, "IfcColumn");
								MakeGeometry(node21);
								levelNode.Children.Add(node21);
							}
						}
					}
					else if (category == "OST_StructuralFoundation")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node22 = new Node(i, familiyInstanceName, "IfcSlab");
								MakeGeometry(node22);
								levelNode.Children.Add(node22);
							}
						}
					}
					else if (category == "OST_StructuralFraming")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node23 = new Node(i, familiyInstanceName, "IfcBeam");
								MakeGeometry(node23);
								levelNode.Children.Add(node23);
							}
						}
					}
					else if (category == "OST_Walls")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (string.IsNullOrEmpty(familiyInstanceName))
							{
								ZalsaNia.Kernel.TX.Properties.TextProperty textProperty13 = rvtStream.GetProperty(i, "WallAttrId.SymbolInfo.Name") as ZalsaNia.Kernel.TX.Properties.TextProperty;
								if (textProperty13 != null)
								{
									familiyInstanceName = textProperty13.Value;
								}
							}
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node24 = new Node(i, familiyInstanceName, "IfcWall");
								MakeGeometry(node24);
								levelNode.Children.Add(node24);
							}
						}
					}
					else if (category == "OST_Windows")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node25 = new Node(i, familiyInstanceName, "IfcWindow");
								MakeGeometry(node25);
								levelNode.Children.Add(node25);
							}
						}
					}
					else if (category == "OST_DuctAccessory" || category == "OST_DuctTerminal" || category == "OST_MechanicalEquipment" || category == "OST_ElectricalEquipment" || category == "OST_SpecialityEquipment" || category == "OST_SecurityDevices" || category == "OST_LightingDevices" || category == "OST_CommunicationDevices" || category == "OST_ElectricalFixtures" || category == "OST_StairsRailingBaluster" || category == "OST_Entourage" || category == "OST_Planting" || category == "OST_Site")
					{
						Node levelNode = GetLevelNode(i);
						if (levelNode != null && GetGeometry(i))
						{
							string familiyInstanceName = GetFamiliyInstanceName(i);
							if (!string.IsNullOrEmpty(familiyInstanceName))
							{
								Node node26 = new Node(i, familiyInstanceName, "IfcBuildingElementProxy");
								MakeGeometry(node26);
								levelNode.Children.Add(node26);
							}
						}
					}
					inProgress?.UpdateProgress();
				}
			}
		}

		/// <summary>
		/// Clears outRootNodes and then fills it. The call order is required: root nodes set
		/// levelsParentNode and gather the levels, level nodes build the extent tree, and only then
		/// can elements be placed under levels.
		/// </summary>
		internal void MakeNodes(StackedProgressDisplayer inProgress, System.Collections.Generic.IList<Node> outRootNodes)
		{
			outRootNodes.Clear();
			Node node = MakeRootNodes();
			MakeLevelNodes();
			MakeNodes(inProgress);
			// With no root node, the level nodes themselves are returned. A Node is added once for
			// each dictionary key, so a level reached under several element indices appears once
			// per key.
			if (node == null)
			{
				foreach (Node value in levelNodes.Values)
				{
					outRootNodes.Add(value);
				}
			}
			else
			{
				outRootNodes.Add(node);
			}
		}
	}
}
