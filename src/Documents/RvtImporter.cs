using ZalsaNia.Cad.Design.DB.Documents;
using ZalsaNia.Cad.Design.DB.Inclusion;
using ZalsaNia.Cad.Design.DB.Representations;
using ZalsaNia.Cad.Design.DB.Wizards.Documents;
using ZalsaNia.Cad.Interop.Kernel.G.Shapes;
using ZalsaNia.Cad.Interop.Kernel.TX.Tools;
using ZalsaNia.Cad.Interop.Revit.XK.Teigha;
using ZalsaNia.Kernel.DB.D3.Shapes;
using ZalsaNia.Kernel.DB.D3.Shapes.Documents;
using ZalsaNia.Kernel.DB.D3.Shapes.Polyhedrons;
using ZalsaNia.Kernel.DB.D3.Shapes.Sheets;
using ZalsaNia.Kernel.DB.Entities;
using ZalsaNia.Kernel.DB.Operations;
using ZalsaNia.Kernel.G;
using ZalsaNia.Kernel.G.D3;
using ZalsaNia.Kernel.G.D3.Curves;
using ZalsaNia.Kernel.G.D3.Shapes;
using ZalsaNia.Kernel.G.D3.Shapes.Creations;
using ZalsaNia.Kernel.G.D3.Shapes.FacetShapes;
using ZalsaNia.Kernel.G.D3.Shapes.Sew;
using ZalsaNia.Kernel.G.D3.Surfaces;
using ZalsaNia.Kernel.GR.Displays;
using ZalsaNia.Kernel.GR.Items;
using ZalsaNia.Kernel.SX;
using ZalsaNia.Kernel.SX.Collections.Generic;
using ZalsaNia.Kernel.TX.Documents;
using ZalsaNia.Kernel.TX.Items;
using ZalsaNia.Kernel.TX.Units;

namespace ZalsaNia.Cad.Interop.Revit.DB.Documents
{
	internal class RvtImporter
	{
		private RvtStream rvtStream;
		private IfcDocumentMaker ifcDocumentMaker;
		private DocumentList documents;

		private bool makesFacetedShapes;
		private bool cleansMesh;
		private bool findsFaces;
		private double cleanTolerance;
		private double angularTolerance;
		private bool fillsHoles;

		private List<RvtShellDescriptor> polyhedronsDescs;
		private List<int> polyhedronsTriangles;
		private List<Point> polyhedronsVertices;

		private List<RvtShellDescriptor> brepsDescs;
		private List<int> brepsLoops;
		private List<Curve> brepsCurves;
		private List<Surface> brepsSurfaces;

		private static void IncludeDocument(DesignDocument inIncludingDoc, DesignDocument inIncludedDoc)
		{
			if (inIncludingDoc != null && inIncludedDoc != null)
			{
				// Inclus.
				new InclusionMaker(inIncludingDoc, true, true).MakeInclusion(inIncludedDoc, WizardDocument.AutomaticWizardModes.None);
			}
		}

		public RvtImporter(RvtStream inRvtStream, IfcDocumentMaker inIfcDocumentMaker, DocumentList inDocs, bool inCreatesExactShapes)
		{
			// Initialisations.
			rvtStream = inRvtStream;
			ifcDocumentMaker = inIfcDocumentMaker;
			documents = inDocs;

			// This constructor never builds faceted shapes, so the mesh options stay unused and
			// the polyhedron lists stay null.
			makesFacetedShapes = cleansMesh = findsFaces = false;
			cleanTolerance = angularTolerance = 0;
			fillsHoles = true;

			// Polyhedrons null.
			polyhedronsDescs = null;
			polyhedronsTriangles = null;
			polyhedronsVertices = null;

			if (inCreatesExactShapes)
			{
				brepsDescs = new List<RvtShellDescriptor>();
				brepsLoops = new List<int>();
				brepsCurves = new List<Curve>();
				brepsSurfaces = new List<Surface>();
			}
			else
			{
				// Breps null.
				brepsDescs = null;
				brepsLoops = null;
				brepsCurves = null;
				brepsSurfaces = null;
			}
		}

		public RvtImporter(RvtStream inRvtStream, IfcDocumentMaker inIfcDocumentMaker, DocumentList inDocs, 
		                   bool inCreatesExactShapes, bool inCleansMesh, double inCleanTolerance, bool inFindsFaces, double inAngularTolerance, bool inFillsHoles)
		{
			// Initialisations.
			rvtStream = inRvtStream;
			ifcDocumentMaker = inIfcDocumentMaker;
			documents = inDocs;

			// Faceted shapes are always the fallback here, so the mesh lists are created whatever
			// inCreatesExactShapes is.
			makesFacetedShapes = true;
			cleansMesh = inCleansMesh;
			cleanTolerance = inCleanTolerance;
			findsFaces = inFindsFaces;
			angularTolerance = inAngularTolerance;
			fillsHoles = inFillsHoles;

			// Initialisations polyhedrons.
			polyhedronsDescs = new List<RvtShellDescriptor>();
			polyhedronsTriangles = new List<int>();
			polyhedronsVertices = new List<Point>();

			if (inCreatesExactShapes)
			{
				// Initialisations des B-Reps.
				brepsDescs = new List<RvtShellDescriptor>();
				brepsLoops = new List<int>();
				brepsCurves = new List<Curve>();
				brepsSurfaces = new List<Surface>();
			}
			else
			{
				// B-Reps null.
				brepsDescs = null;
				brepsLoops = null;
				brepsCurves = null;
				brepsSurfaces = null;
			}
		}

		/// <summary>
		/// Display-only path: each display is copied into a polyhedron entity, with no solid
		/// geometry built.
		/// </summary>
		private void ImportPolyhedron(DesignDocument inDoc, System.Collections.Generic.IList<GeneralDisplay> inDisplays)
		{
			// Si il y a des displays (des polyhedrons):
			if (inDisplays != null && inDisplays.Count > 0)
			{
				// Creation operation.
				EntitiesCreation vCreationOperation = new EntitiesCreation(inDoc, 0);

				// Shapes folder.
				PolyhedronsFolderEntity vPolyhedronsFolder = PolyhedronsFolderEntity.GetOrCreateFolder(inDoc);

				// Polyhedrons monikers.
				ItemMonikerKey vMonikerKey = 
					new ItemMonikerKey(new ItemOperationKey(vCreationOperation.Id));

				foreach (GeneralDisplay vDisplay in inDisplays)
				{
					// Creation du PolyhedronEntity.
					PolyhedronEntity vPolyhedron = new PolyhedronEntity(inDoc, 0);

					// Creation du Polyhedron.
					ZalsaNia.Kernel.G.D3.Shapes.Polyhedrons.Polyhedron vPoly = 
						new ZalsaNia.Kernel.G.D3.Shapes.Polyhedrons.Polyhedron(vPolyhedron);

					// Creation du display.
					RollbackableGeneralDisplay vNewDisplay = 
						new RollbackableGeneralDisplay(vPolyhedron);

					// Ajout des items d'affichage dans le nouvel affichage.
					foreach (DisplayItem vDisplayItem in vDisplay.Items)
					{
						// Ajout.
						vNewDisplay.Add(vDisplayItem.Clone(CloneMethod.FollowShared));
					}

					// Couleurs.
					vNewDisplay.DefaultColor = 
						vDisplay.DefaultColor;

					// Transparence.
					vNewDisplay.DefaultTransparency = 
						vDisplay.DefaultTransparency;

					// Filtres Fonctions.
					vNewDisplay.IsSmallFeatureCulled = 
						vDisplay.IsSmallFeatureCulled;

					// Effaçable par les filtres.
					vNewDisplay.IsFilterable = vDisplay.IsFilterable;

					// Affichage sur la matière ou pas ?
					vNewDisplay.IsOnShapeCoat = vDisplay.IsOnShapeCoat;

					// Décomposable ou Fractionnable ?
					vNewDisplay.IsCuttable = vDisplay.IsCuttable;

					// Is culled ?
					vNewDisplay.IsCullable = vDisplay.IsCullable;

					// Affèctation du nouvel affichage au Polyhedron.
					vPoly.Display = vNewDisplay;

					// Affectation des monikers.
					vPoly.SetDefaultMonikers(vMonikerKey);

					// Affectation de la géométrie.
					vPolyhedron.Geometry = vPoly;

					// Ajout au doc.
					vCreationOperation.AddChildEntity(vPolyhedron);
					vPolyhedronsFolder.AddEntity(vPolyhedron);

					// Dans les représentations du cad.
					foreach (RepresentationEntity vRepr in inDoc.RepresentationsFolderEntity.Representations)
					{
						vRepr.AddRepresentationConstituent(vPolyhedron);
					}
				}

				// Creation happens only if at least one display gave a polyhedron.
				if (vCreationOperation.ChildEntityCount > 0)
				{
					// Creation.
					vCreationOperation.Create();
				}
			}
		}

		private void ImportFacetedShapes(DesignDocument inDoc, int inEltIndex)
		{
			// Récupèration des facettes.
			rvtStream.GetGeometry(inEltIndex, polyhedronsDescs, polyhedronsTriangles, polyhedronsVertices);

			// Integrity.
			if (polyhedronsDescs.Count < 1 || polyhedronsTriangles.Count < 3 || polyhedronsVertices.Count < 3)
			{
				return;
			}

			// Operation de creation.
			EntitiesCreation vCreationOperation = new EntitiesCreation(inDoc, 0);

			// ItemOperation / LevelKey.
			ItemOperationKey vOperationKey = new ItemOperationKey(vCreationOperation.Id);

			// Index dans le tableau de triangles.
			int vTrianglesIndex = 0;

			// Pour chaque shell, il y a des facettes et une couleur différente. On fait un shape par shell.
			for (int vShellIndex = 0; vShellIndex < this.polyhedronsDescs.Count; vShellIndex++)
			{
				// Creation.
				TrianglesFacetedShapeMaker vFacetedShapeMaker = 
					new TrianglesFacetedShapeMaker(Version.Current);

				// Precisions par défaut.
				vFacetedShapeMaker.DistancePrecision = 0.00000001;
				vFacetedShapeMaker.PlanarAngularPrecision = 0.00000001;

				// Les options qui changent le résultat final.
				vFacetedShapeMaker.CleansMesh = this.cleansMesh;
				vFacetedShapeMaker.CleanTolerance = this.cleanTolerance;

				// On cherche les faces dans les cas ou on transforme le polyhedron en Shape parfait. S'il y a des erreurs dans le modèle, il peut y avoir des erreurs de meshing / 
				if (this.cleansMesh == true) vFacetedShapeMaker.FindFaces = this.findsFaces;
				else vFacetedShapeMaker.FindFaces = false;

				vFacetedShapeMaker.AngularPrecision = this.angularTolerance;
				vFacetedShapeMaker.FillsHoles = this.fillsHoles;

				// Ajout des triangles, des vertices au FacetedShapeMaker.
				for (; vTrianglesIndex < this.polyhedronsDescs[vShellIndex].FacesCount; vTrianglesIndex += 3)
				{
					vFacetedShapeMaker.AddTriangle(this.polyhedronsVertices[this.polyhedronsTriangles[vTrianglesIndex]],
					                               this.polyhedronsVertices[this.polyhedronsTriangles[vTrianglesIndex + 1]],
					                               this.polyhedronsVertices[this.polyhedronsTriangles[vTrianglesIndex + 2]]);
				}

				// Creation du shape.
				ShapeEntity vShapeEntity = new ShapeEntity(inDoc, 0);

				Shape vShape;
				// A shell that fails to build is skipped, and the other shells of the element are
				// still created.
				try { vShape = vFacetedShapeMaker.MakeShape(vShapeEntity, vOperationKey); }
				catch { vShape = null; }

				if (vShape != null)
				{
					// Monikers du shape.
					ItemMonikerKey vMonikerKey = 
						new ItemMonikerKey(vShape.LevelKey, vOperationKey);

					vShape.SetDefaultMonikers(vMonikerKey);

					// Parametres du shape.
					vShapeEntity.Geometry = vShape;
					vShapeEntity.ExplicitColor = this.polyhedronsDescs[vShellIndex].Color;
					vShapeEntity.ExplicitTransparency = this.polyhedronsDescs[vShellIndex].Transparency;

					// Ajout dans le cad.
					inDoc.ShapesFolderEntity.AddEntity(vShapeEntity);
					vCreationOperation.AddChildEntity(vShapeEntity);

					// Dans les représentations du cad.
					foreach (RepresentationEntity vRepr in inDoc.RepresentationsFolderEntity.Representations)
					{
						vRepr.AddRepresentationConstituent(vShapeEntity);
					}
				}
			}

			// Create is called only when at least one entity was added, so an element with no
			// usable shell leaves no empty operation.
			if (vCreationOperation.ChildEntityCount > 0)
			{
				// Creation de l'operation.
				vCreationOperation.Create();
			}
		}

		private bool ImportExactShapes(DesignDocument inDoc, int inEltIndex)
		{
			// Integrity.
			if (brepsDescs == null || brepsSurfaces == null || brepsLoops == null || brepsCurves == null) return false;

			// Récupèration des surfaces.
			rvtStream.GetGeometry(inEltIndex, brepsDescs, brepsSurfaces, brepsLoops, brepsCurves);

			// Integrity.
			if (brepsDescs.Count < 1 || brepsSurfaces.Count < 1 || brepsLoops.Count < 1 || brepsCurves.Count < 1)
			{
				return false;
			}

			// Constructeur de surface trimmées.
			TrimmedSheetMaker vTrimmedSheetMaker = new TrimmedSheetMaker(Version.Current);
			vTrimmedSheetMaker.UsesBRepMethod = false;

			// Courbes / tous les Shapes à creer.
			List<CurveList> vCurveLists = new List<CurveList>();
			ShapeList vAllShapes = new ShapeList();

			// ZalsaNia ShapeEntities.
			List<ShapeEntity> vZalsaNiaShapesEntities = new List<ShapeEntity>();

			// Operation de creation.
			EntitiesCreation vCreationOperation = new EntitiesCreation(inDoc, 0);

			ItemOperationKey vOperationKey = new ItemOperationKey(vCreationOperation.Id);

			// Selon le nb de surfaces.
			int vShellIndex = 0, vGeomIndex = 0, vLoopIndex = 0, vLoopGeomIndex = 0;

			// For chaque shell...
			for (; vShellIndex < this.brepsDescs.Count; vShellIndex++)
			{
				// Clear des shapes.
				vAllShapes.Clear();

				// Selon les faces.
				for (; vGeomIndex < this.brepsDescs[vShellIndex].FacesCount; vGeomIndex++)
				{
					// Création de la surface.
					vTrimmedSheetMaker.Surface = new OrientedSurface(this.brepsSurfaces[vGeomIndex], false);

					// Clear de la liste de courbes.
					vCurveLists.Clear();

					// On fait toutes les boucles.
					for (int vLoopsCount = this.brepsLoops[vLoopIndex++]; vLoopsCount > 0; vLoopsCount--)
					{
						// Faire une loop.
						CurveList vCurveList = new CurveList();
						// The curve index advances across all faces and shells, so curves must
						// appear in the same order as the counts in the loop array.
						for (int vCurvesCount = this.brepsLoops[vLoopIndex++]; vCurvesCount > 0; vCurvesCount--)
						{
							// Ajout.
							vCurveList.Add(this.brepsCurves[vLoopGeomIndex++]);
						}

						// Ajout de la courbe.
						vCurveLists.Add(vCurveList);
					}

					// Faire les courbes.
					vTrimmedSheetMaker.SetCurves(vCurveLists, null);

					// Faire le shape.
					Shape vShape;
					try { vShape = (Shape)vTrimmedSheetMaker.Make(null, null); }
					catch { vShape = null; }

					// Integrity.
					if (vShape == null)
					{
						// A single failed face abandons the whole exact import, and the caller
						// then falls back to the faceted or polyhedron path for this element;
						// nothing has been added to the document yet at this point.
						return false;
					}

					vAllShapes.Add(vShape);

				}

				// Si il y a bien des facettes.
				if (vAllShapes.Count > 0)
				{
					// Faire un sew s'il y en a.
					if (vAllShapes.Count > 1)
					{
						// The first sheet becomes the target and is removed from the list, so the
						// remaining sheets passed as tools never include it.
						SheetsSewer vSheetSewer = new SheetsSewer(Version.Current, vAllShapes.ExtractFirst());
						vSheetSewer.AllowDisjoin = true;
						vSheetSewer.CreateNewBodies = true;
						vSheetSewer.Tools = vAllShapes;
						try { vSheetSewer.Sew(null); }
						catch { vSheetSewer.Shape = null; }

						// Sewing counts as successful only when no bodies stay unsewn; otherwise
						// the element falls back to the other import path rather than keeping
						// partial geometry.
						if (vSheetSewer.Shape != null && ParasolidTools.IsUnsewnBodiesNullOrEmpty(vSheetSewer))
						{
							vAllShapes.Clear();
							vAllShapes.Add(vSheetSewer.Shape);
							// With disjoint sewing allowed, separate bodies come back as new
							// shapes, and each becomes its own shape entity with the shell colour.
							vAllShapes.AddRange(vSheetSewer.NewShapes);
						}
						else
						{
							return false;
						}
					}

					// Faire les shape entities.
					for (int vTSShapeIndex = 0; vTSShapeIndex < vAllShapes.Count; vTSShapeIndex++)
					{
						// ShapeEntity.
						ShapeEntity vZalsaNiaShE = new ShapeEntity(inDoc, 0);

						// Monikers du shape.
						ItemMonikerKey vMonikerKey = 
							new ItemMonikerKey(vAllShapes[vTSShapeIndex].LevelKey, vOperationKey);

						vAllShapes[vTSShapeIndex].SetDefaultMonikers(vMonikerKey);

						// Parametres du shape.
						vZalsaNiaShE.Geometry = vAllShapes[vTSShapeIndex];
						vZalsaNiaShE.ExplicitColor = this.brepsDescs[vShellIndex].Color;
						vZalsaNiaShE.ExplicitTransparency = this.brepsDescs[vShellIndex].Transparency;

						vZalsaNiaShapesEntities.Add(vZalsaNiaShE);
					}
				}
			}

			if (vZalsaNiaShapesEntities.Count == 0)
			{
				return false;
			}

			// Inserions.
			foreach (ShapeEntity vZalsaNiaShapeEnt in vZalsaNiaShapesEntities)
			{
				// Ajout dans le cad.
				inDoc.ShapesFolderEntity.AddEntity(vZalsaNiaShapeEnt);
				vCreationOperation.AddChildEntity(vZalsaNiaShapeEnt);

				// Dans les représentations du cad.
				foreach (RepresentationEntity vRepr in inDoc.RepresentationsFolderEntity.Representations)
				{
					// Ajout.
					vRepr.AddRepresentationConstituent(vZalsaNiaShapeEnt);
				}
			}

			// Création.
			vCreationOperation.Create();

			return true;
		}

		public DesignDocument Import(RvtTree.Node inNode, StackedProgressDisplayer inProgress)
		{
			if (inNode == null || !inNode.IsSelected) return null;

			// Creation du part ou de l'assembly.
			DesignDocument vDoc;
			// A node with children becomes an assembly, a leaf becomes a part.
			if (inNode.Children != null && inNode.Children.Count > 0)
			{
				vDoc = ifcDocumentMaker.NewAssemblyDocument(inNode.IfcClassName);
			}
			else
			{
				vDoc = ifcDocumentMaker.NewPartDocument(inNode.IfcClassName);
			}

			if (vDoc != null)
			{
				// Nom du doc.
				vDoc.Name.NotLocalizedString = inNode.Name;

				// Unité de longueur.
				SimpleUnit vLengthUnit = rvtStream.GetLengthUnit();
				if (vLengthUnit != null && vDoc.UnitsOptionSet != null)
				{
					vDoc.UnitsOptionSet.SetUnitFormat(UnitType.Length, new UnitFormat(vLengthUnit.Id));
				}

				// Ajout dans les docs.
				documents.Add(vDoc);

				// Importation de la géométrie.
				if (!ImportExactShapes(vDoc, inNode.ElementIndex))
				{
					if (this.makesFacetedShapes)
					{
						ImportFacetedShapes(vDoc, inNode.ElementIndex);
					}
					else
					{
						ImportPolyhedron(vDoc, inNode.Displays);
					}
				}

				// Pour Chaque enfant.
				if (inNode.Children != null && inNode.Children.Count > 0)
				{
					// Progress.
					if (inProgress != null)
					{
						// One progress step per child, advanced after each child and its whole
						// subtree are done.
						inProgress.NewProgression(inNode.Children.Count);
					}
					foreach (RvtTree.Node vNodeChild in inNode.Children)
					{
						// Ajout inclusions.
						IncludeDocument(vDoc, Import(vNodeChild, inProgress));

						// Progress.
						if (inProgress != null)
						{
							inProgress.UpdateProgress();
						}
					}
				}
			}

			return vDoc;
		}
	}
}
