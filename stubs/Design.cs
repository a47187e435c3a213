// Stand-in for the CAD host's design documents (ZalsaNia.Cad.Design): the real ones ship with the
// host, which is not on this machine. Part and assembly documents keep their units, shapes,
// representations, working stage and the documents included in them.
using System.Collections.Generic;
using System.Linq;
using ZalsaNia.Cad.Design.DB.Representations;
using ZalsaNia.Cad.Design.DB.Wizards.Documents;
using ZalsaNia.Kernel.DB.D3.Shapes.Documents;
using ZalsaNia.Kernel.DB.Documents;
using ZalsaNia.Kernel.DB.Entities;
using ZalsaNia.Kernel.DB.Operations;
using ZalsaNia.Kernel.TX.Units;

namespace ZalsaNia.Cad.Design.DB.Documents
{
    /// <summary>
    /// A design document: a part or an assembly.
    /// </summary>
    public abstract class DesignDocument : Document
    {
        /// <summary>
        /// Initializes an empty document with one representation, working in no stage yet.
        /// </summary>
        protected DesignDocument()
        {
            ShapesFolderEntity = new ShapesFolderEntity(this);
            RepresentationsFolderEntity = new RepresentationsFolderEntity(this);
            RepresentationsFolderEntity.AddEntity(new RepresentationEntity(this));
            ModelingStageOperation = new Operation(this);
        }

        /// <summary>
        /// Gets the unit formats.
        /// </summary>
        public UnitsOptionSet UnitsOptionSet { get; } = new UnitsOptionSet();

        /// <summary>
        /// Gets the shapes folder.
        /// </summary>
        public ShapesFolderEntity ShapesFolderEntity { get; }

        /// <summary>
        /// Gets the representations folder.
        /// </summary>
        public RepresentationsFolderEntity RepresentationsFolderEntity { get; }

        /// <summary>
        /// Gets the operation that opens the modeling stage.
        /// </summary>
        public Operation ModelingStageOperation { get; }

        /// <summary>
        /// Gets or sets the operation of the stage the document works in.
        /// </summary>
        public Operation WorkingStageOperation { get; set; }

        /// <summary>
        /// Gets the documents included in this one.
        /// </summary>
        public List<DesignDocument> Inclusions { get; } = new List<DesignDocument>();
    }

    /// <summary>
    /// A part document.
    /// </summary>
    public class PartDocument : DesignDocument
    {
    }

    /// <summary>
    /// An assembly document.
    /// </summary>
    public class AssemblyDocument : DesignDocument
    {
    }
}

namespace ZalsaNia.Cad.Design.DB.Representations
{
    /// <summary>
    /// A representation: the entities that make up one view of a document.
    /// </summary>
    public class RepresentationEntity : Entity
    {
        /// <summary>
        /// Initializes an empty representation.
        /// </summary>
        public RepresentationEntity(Document inDocument)
            : base(inDocument)
        {
        }

        /// <summary>
        /// Gets the entities of the representation.
        /// </summary>
        public List<Entity> Constituents { get; } = new List<Entity>();

        /// <summary>
        /// Adds an entity to the representation.
        /// </summary>
        public void AddRepresentationConstituent(Entity inEntity)
        {
            Constituents.Add(inEntity);
        }
    }

    /// <summary>
    /// The folder of a document's representations.
    /// </summary>
    public class RepresentationsFolderEntity : FolderEntity
    {
        /// <summary>
        /// Initializes an empty folder.
        /// </summary>
        public RepresentationsFolderEntity(Document inDocument)
            : base(inDocument)
        {
        }

        /// <summary>
        /// Gets the representations.
        /// </summary>
        public IEnumerable<RepresentationEntity> Representations => Entities.OfType<RepresentationEntity>();
    }
}

namespace ZalsaNia.Cad.Design.DB.Wizards.Documents
{
    /// <summary>
    /// Wizard documents.
    /// </summary>
    public static class WizardDocument
    {
        /// <summary>
        /// The wizards run when a document is included.
        /// </summary>
        public enum AutomaticWizardModes
        {
            /// <summary>
            /// No wizard.
            /// </summary>
            None
        }
    }
}

namespace ZalsaNia.Cad.Design.DB.Inclusion
{
    /// <summary>
    /// Includes documents in a document.
    /// </summary>
    public class InclusionMaker
    {
        private readonly Documents.DesignDocument includingDocument;

        /// <summary>
        /// Initializes the maker for the including document.
        /// </summary>
        public InclusionMaker(Documents.DesignDocument inIncludingDocument, bool inCreatesOperation, bool inIsFixed)
        {
            includingDocument = inIncludingDocument;
        }

        /// <summary>
        /// Includes the document.
        /// </summary>
        public void MakeInclusion(Documents.DesignDocument inIncludedDocument, WizardDocument.AutomaticWizardModes inModes)
        {
            includingDocument.Inclusions.Add(inIncludedDocument);
        }
    }
}
