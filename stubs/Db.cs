// Stand-in for the CAD host's document database (ZalsaNia.Kernel.DB): the real one ships with the
// host, which is not on this machine. Documents keep their folders, entities and the operations
// created in them.
using System.Collections.Generic;
using System.Linq;
using ZalsaNia.Kernel.DB.D3.Shapes.Sheets;
using ZalsaNia.Kernel.DB.Documents;
using ZalsaNia.Kernel.DB.Entities;
using ZalsaNia.Kernel.DB.Operations;
using ZalsaNia.Kernel.G;
using ZalsaNia.Kernel.SX.Drawing;
using ZalsaNia.Kernel.SX.Globalization;
using ZalsaNia.Kernel.TX.Documents;
using ZalsaNia.Kernel.TX.Pdm;

namespace ZalsaNia.Kernel.DB.Documents
{
    /// <summary>
    /// A document of the database.
    /// </summary>
    public class Document : IDocument
    {
        private int lastOperationId;

        /// <summary>
        /// Initializes an empty document.
        /// </summary>
        public Document()
        {
            PublishingsFolderEntity = new FolderEntity(this);
            ProvidedFunctionsFolderEntity = new FolderEntity(this);
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public LocalizableString Name { get; } = new LocalizableString(string.Empty);

        /// <summary>
        /// Gets the folder of what the document publishes.
        /// </summary>
        public FolderEntity PublishingsFolderEntity { get; }

        /// <summary>
        /// Gets the folder of the functions the document provides.
        /// </summary>
        public FolderEntity ProvidedFunctionsFolderEntity { get; }

        /// <summary>
        /// Gets the other folders, made on demand.
        /// </summary>
        public List<FolderEntity> Folders { get; } = new List<FolderEntity>();

        /// <summary>
        /// Gets the operations created, in order.
        /// </summary>
        public List<Operation> Operations { get; } = new List<Operation>();

        /// <inheritdoc/>
        public IPdmClient ManagingPdm { get; internal set; }

        /// <inheritdoc/>
        public bool IsManagedByPdm => ManagingPdm != null;

        internal int NewOperationId()
        {
            return ++lastOperationId;
        }
    }
}

namespace ZalsaNia.Kernel.DB.Entities
{
    /// <summary>
    /// An entity of a document.
    /// </summary>
    public class Entity
    {
        /// <summary>
        /// Initializes an entity of inDocument.
        /// </summary>
        public Entity(Document inDocument)
        {
            Document = inDocument;
        }

        /// <summary>
        /// Gets the document.
        /// </summary>
        public Document Document { get; }
    }

    /// <summary>
    /// An entity that holds others.
    /// </summary>
    public class FolderEntity : Entity
    {
        /// <summary>
        /// Initializes an empty folder of inDocument.
        /// </summary>
        public FolderEntity(Document inDocument)
            : base(inDocument)
        {
        }

        /// <summary>
        /// Gets the entities held.
        /// </summary>
        public List<Entity> Entities { get; } = new List<Entity>();

        /// <summary>
        /// Adds an entity.
        /// </summary>
        public void AddEntity(Entity inEntity)
        {
            Entities.Add(inEntity);
        }
    }
}

namespace ZalsaNia.Kernel.DB.Operations
{
    /// <summary>
    /// An operation of a document, recorded in it when created.
    /// </summary>
    public class Operation
    {
        /// <summary>
        /// Initializes an operation of inDocument with a new id.
        /// </summary>
        public Operation(Document inDocument)
        {
            Document = inDocument;
            Id = inDocument.NewOperationId();
        }

        /// <summary>
        /// Gets the document.
        /// </summary>
        public Document Document { get; }

        /// <summary>
        /// Gets the id, one of its document's.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Creates the operation in its document.
        /// </summary>
        public virtual void Create()
        {
            Document.Operations.Add(this);
        }
    }

    /// <summary>
    /// The operation that creates entities.
    /// </summary>
    public class EntitiesCreation : Operation
    {
        /// <summary>
        /// Initializes the operation.
        /// </summary>
        public EntitiesCreation(Document inDocument, int inOptions)
            : base(inDocument)
        {
        }

        /// <summary>
        /// Gets the entities it creates.
        /// </summary>
        public List<Entity> ChildEntities { get; } = new List<Entity>();

        /// <summary>
        /// Gets how many entities it creates.
        /// </summary>
        public int ChildEntityCount => ChildEntities.Count;

        /// <summary>
        /// Adds an entity to create.
        /// </summary>
        public void AddChildEntity(Entity inEntity)
        {
            ChildEntities.Add(inEntity);
        }
    }
}

namespace ZalsaNia.Kernel.DB.Functions
{
    /// <summary>
    /// The operation that makes a document provide the functions of another.
    /// </summary>
    public class ProvidedFunctionCreation : Operation
    {
        private readonly FolderEntity providedFunctions;

        /// <summary>
        /// Initializes the operation: inDocument will provide the functions of the folders given,
        /// which belong to the function's document.
        /// </summary>
        public ProvidedFunctionCreation(Document inDocument, int inOptions, FolderEntity inPublishings, FolderEntity inProvidedFunctions)
            : base(inDocument)
        {
            providedFunctions = inProvidedFunctions;
        }

        /// <summary>
        /// Records the function in the document's provided functions.
        /// </summary>
        public override void Create()
        {
            Document.ProvidedFunctionsFolderEntity.AddEntity(providedFunctions);
            base.Create();
        }
    }
}

namespace ZalsaNia.Kernel.DB.D3.Shapes.Sheets
{
    /// <summary>
    /// An entity that carries geometry, such as a sheet, a solid or a polyhedron.
    /// </summary>
    public abstract class GeometricEntity : Entity
    {
        /// <summary>
        /// Initializes the entity.
        /// </summary>
        protected GeometricEntity(Document inDocument)
            : base(inDocument)
        {
        }

        /// <summary>
        /// Gets or sets the geometry.
        /// </summary>
        public Geometry Geometry { get; set; }
    }
}

namespace ZalsaNia.Kernel.DB.D3.Shapes
{
    /// <summary>
    /// An entity whose geometry is a shape.
    /// </summary>
    public class ShapeEntity : GeometricEntity
    {
        /// <summary>
        /// Initializes the entity.
        /// </summary>
        public ShapeEntity(Document inDocument, int inOptions)
            : base(inDocument)
        {
        }

        /// <summary>
        /// Gets or sets the colour.
        /// </summary>
        public Color ExplicitColor { get; set; }

        /// <summary>
        /// Gets or sets the transparency.
        /// </summary>
        public Transparency ExplicitTransparency { get; set; }
    }
}

namespace ZalsaNia.Kernel.DB.D3.Shapes.Documents
{
    /// <summary>
    /// The folder of a document's shapes.
    /// </summary>
    public class ShapesFolderEntity : FolderEntity
    {
        /// <summary>
        /// Initializes an empty folder.
        /// </summary>
        public ShapesFolderEntity(Document inDocument)
            : base(inDocument)
        {
        }
    }
}

namespace ZalsaNia.Kernel.DB.D3.Shapes.Polyhedrons
{
    /// <summary>
    /// An entity whose geometry is a polyhedron.
    /// </summary>
    public class PolyhedronEntity : GeometricEntity
    {
        /// <summary>
        /// Initializes the entity.
        /// </summary>
        public PolyhedronEntity(Document inDocument, int inOptions)
            : base(inDocument)
        {
        }
    }

    /// <summary>
    /// The folder of a document's polyhedrons.
    /// </summary>
    public class PolyhedronsFolderEntity : FolderEntity
    {
        private PolyhedronsFolderEntity(Document inDocument)
            : base(inDocument)
        {
        }

        /// <summary>
        /// Gets the document's polyhedrons folder, made when it has none.
        /// </summary>
        public static PolyhedronsFolderEntity GetOrCreateFolder(Document inDocument)
        {
            PolyhedronsFolderEntity folder = inDocument.Folders.OfType<PolyhedronsFolderEntity>().FirstOrDefault();
            if (folder == null)
            {
                folder = new PolyhedronsFolderEntity(inDocument);
                inDocument.Folders.Add(folder);
            }
            return folder;
        }
    }
}
