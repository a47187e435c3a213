// Stand-in for the CAD host's PDM (ZalsaNia.Kernel.TX.Pdm): the real one is a database client of the
// host, which is not on this machine. This one keeps projects, folders, document items and their
// properties in memory, each project and item with one minor revision.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZalsaNia.Cad.Design.DB.Documents;
using ZalsaNia.Kernel.SX.Globalization;
using ZalsaNia.Kernel.TX.Documents;
using ZalsaNia.Kernel.TX.Pdm.Elements;
using ZalsaNia.Kernel.TX.Pdm.Properties;
using ZalsaNia.Kernel.TX.Properties;
using HostList = ZalsaNia.Kernel.SX.Collections.Generic;

namespace ZalsaNia.Kernel.TX.Pdm
{
    /// <summary>
    /// A PDM client.
    /// </summary>
    public interface IPdmClient
    {
        /// <summary>
        /// Gets the property definition with that id, or null.
        /// </summary>
        IPdmPropertyDefinition FindPropertyDefinition(string inId);

        /// <summary>
        /// Gets the property of the project or document item with that minor revision, or null.
        /// </summary>
        Property GetDocumentProperty(int inMinorRevisionId, IPdmPropertyDefinition inDefinition);

        /// <summary>
        /// Finds the minor revisions of the document items that meet the condition, in inScope
        /// (null: everywhere), inMaxCount at most.
        /// </summary>
        void SearchRevisionWithProperties(PdmPropertyFieldCondition inCondition, PdmPropertyDefinitionList inReadDefinitions, INodeObject inScope, bool inSearchesSubfolders, PropertyList inReadProperties, bool inSearchesReferences, string inText, RevisionFilter inFilter, CultureInfo inCulture, int inMaxCount, ref HostList.List<IMinorRevisionData> outMinorRevisions, ref HostList.List<IData> outResults);

        /// <summary>
        /// Gets the document item with that minor revision, or null.
        /// </summary>
        IDocumentItem SearchDocumentItem(int inMinorRevisionId);

        /// <summary>
        /// Gets the document item that holds the document, or null.
        /// </summary>
        IDocumentItem SearchDocumentItem(IDocument inDocument);
    }

    /// <summary>
    /// A folder of the PDM.
    /// </summary>
    public interface INodeObject
    {
        /// <summary>
        /// Gets the project of the folder.
        /// </summary>
        PdmProject Project { get; }

        /// <summary>
        /// Adds a subfolder of that name.
        /// </summary>
        INodeObject AddFolder(LocalizableString inName, bool inCommits);
    }

    /// <summary>
    /// A document item of the PDM.
    /// </summary>
    public interface IDocumentItem
    {
        /// <summary>
        /// Gets the project of the item.
        /// </summary>
        PdmProject Project { get; }

        /// <summary>
        /// Opens the document of the item.
        /// </summary>
        IDocument OpenLastValidMinorRevisionDocument();

        /// <summary>
        /// Moves the item into another folder.
        /// </summary>
        void Move(INodeObject inFolder);

        /// <summary>
        /// Saves the item.
        /// </summary>
        void Save();
    }

    /// <summary>
    /// Holds the PDM client the host works with.
    /// </summary>
    public static class PdmClientStore
    {
        /// <summary>
        /// Gets or sets the current client.
        /// </summary>
        public static IPdmClient CurrentPdmClient { get; set; }
    }

    /// <summary>
    /// A PDM client that keeps everything in memory.
    /// </summary>
    public class MemoryPdmClient : IPdmClient
    {
        private readonly List<PdmProject> projects = new List<PdmProject>();
        private int lastMinorRevisionId;

        /// <summary>
        /// Adds a project with its root folder.
        /// </summary>
        public PdmProject AddProject(string inName)
        {
            PdmProject project = new PdmProject(this, inName, NewMinorRevisionId());
            projects.Add(project);
            return project;
        }

        internal int NewMinorRevisionId()
        {
            return ++lastMinorRevisionId;
        }

        private IEnumerable<PdmDocumentItem> Items(INodeObject inScope)
        {
            return inScope == null ? projects.SelectMany(project => project.RootFolder.AllItems()) : ((PdmFolder)inScope).AllItems();
        }

        /// <inheritdoc/>
        public IPdmPropertyDefinition FindPropertyDefinition(string inId)
        {
            return inId == UniversalPropertyDefinitions.ManufacturerPartNumber.Id ? UniversalPropertyDefinitions.ManufacturerPartNumber : null;
        }

        /// <inheritdoc/>
        public Property GetDocumentProperty(int inMinorRevisionId, IPdmPropertyDefinition inDefinition)
        {
            PdmElement element = projects.Concat<PdmElement>(Items(null)).FirstOrDefault(found => found.MinorRevisionId == inMinorRevisionId);
            Property property = null;
            element?.Properties.TryGetValue(inDefinition.Id, out property);
            return property;
        }

        /// <inheritdoc/>
        public void SearchRevisionWithProperties(PdmPropertyFieldCondition inCondition, PdmPropertyDefinitionList inReadDefinitions, INodeObject inScope, bool inSearchesSubfolders, PropertyList inReadProperties, bool inSearchesReferences, string inText, RevisionFilter inFilter, CultureInfo inCulture, int inMaxCount, ref HostList.List<IMinorRevisionData> outMinorRevisions, ref HostList.List<IData> outResults)
        {
            outMinorRevisions = new HostList.List<IMinorRevisionData>();
            outResults = new HostList.List<IData>();
            // Each item has one minor revision, which is its last valid one.
            foreach (PdmDocumentItem item in Items(inScope).Where(found => inCondition.Matches(found.Properties)).Take(inMaxCount))
            {
                outMinorRevisions.Add(item);
                outResults.Add(item);
            }
        }

        /// <inheritdoc/>
        public IDocumentItem SearchDocumentItem(int inMinorRevisionId)
        {
            return Items(null).FirstOrDefault(item => item.MinorRevisionId == inMinorRevisionId);
        }

        /// <inheritdoc/>
        public IDocumentItem SearchDocumentItem(IDocument inDocument)
        {
            return Items(null).FirstOrDefault(item => item.Document == inDocument);
        }
    }

    /// <summary>
    /// A folder of the in-memory PDM.
    /// </summary>
    public class PdmFolder : INodeObject
    {
        internal PdmFolder(PdmProject inProject, string inName)
        {
            Project = inProject;
            Name = inName;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; }

        /// <inheritdoc/>
        public PdmProject Project { get; }

        /// <summary>
        /// Gets the subfolders.
        /// </summary>
        public List<PdmFolder> Folders { get; } = new List<PdmFolder>();

        /// <summary>
        /// Gets the document items.
        /// </summary>
        public List<PdmDocumentItem> Items { get; } = new List<PdmDocumentItem>();

        /// <inheritdoc/>
        public INodeObject AddFolder(LocalizableString inName, bool inCommits)
        {
            PdmFolder folder = new PdmFolder(Project, inName.NotLocalizedString);
            Folders.Add(folder);
            return folder;
        }

        internal PdmDocumentItem AddDocument(DesignDocument inDocument)
        {
            PdmDocumentItem item = new PdmDocumentItem(this, inDocument, Project.Client.NewMinorRevisionId());
            inDocument.ManagingPdm = Project.Client;
            Items.Add(item);
            return item;
        }

        internal IEnumerable<PdmDocumentItem> AllItems()
        {
            return Items.Concat(Folders.SelectMany(folder => folder.AllItems()));
        }
    }

    /// <summary>
    /// A document item of the in-memory PDM.
    /// </summary>
    public class PdmDocumentItem : PdmElement, IDocumentItem
    {
        internal PdmDocumentItem(PdmFolder inFolder, DesignDocument inDocument, int inMinorRevisionId)
            : base(inMinorRevisionId)
        {
            Folder = inFolder;
            Document = inDocument;
        }

        /// <summary>
        /// Gets the folder that holds the item.
        /// </summary>
        public PdmFolder Folder { get; private set; }

        /// <summary>
        /// Gets the document.
        /// </summary>
        public DesignDocument Document { get; }

        /// <summary>
        /// Gets how many times the item was saved.
        /// </summary>
        public int SaveCount { get; private set; }

        /// <inheritdoc/>
        public PdmProject Project => Folder.Project;

        /// <inheritdoc/>
        public IDocument OpenLastValidMinorRevisionDocument()
        {
            return Document;
        }

        /// <inheritdoc/>
        public void Move(INodeObject inFolder)
        {
            Folder.Items.Remove(this);
            Folder = (PdmFolder)inFolder;
            Folder.Items.Add(this);
        }

        /// <inheritdoc/>
        public void Save()
        {
            SaveCount++;
        }
    }
}

namespace ZalsaNia.Kernel.TX.Pdm.Elements
{
    /// <summary>
    /// A minor revision.
    /// </summary>
    public interface IMinorRevisionData
    {
        /// <summary>
        /// Gets the id of the minor revision.
        /// </summary>
        int MinorRevisionId { get; }
    }

    /// <summary>
    /// A search result.
    /// </summary>
    public interface IData
    {
        /// <summary>
        /// Gets the properties of the result, by definition id.
        /// </summary>
        Dictionary<string, Property> Properties { get; }
    }

    /// <summary>
    /// Which revisions a search looks at.
    /// </summary>
    public enum RevisionFilter
    {
        /// <summary>
        /// The last major revision that is not obsolete.
        /// </summary>
        LastNotObsoleteMajorRevision
    }

    /// <summary>
    /// A project or document item of the in-memory PDM, with its one minor revision.
    /// </summary>
    public abstract class PdmElement : IMinorRevisionData, IData
    {
        /// <summary>
        /// Initializes the element with its minor revision id.
        /// </summary>
        protected PdmElement(int inMinorRevisionId)
        {
            MinorRevisionId = inMinorRevisionId;
        }

        /// <inheritdoc/>
        public int MinorRevisionId { get; }

        /// <inheritdoc/>
        public Dictionary<string, Property> Properties { get; } = new Dictionary<string, Property>();

        /// <summary>
        /// Gets the last valid minor revision.
        /// </summary>
        public IMinorRevisionData GetLastValidMinorRevision()
        {
            return this;
        }
    }

    /// <summary>
    /// A project of the in-memory PDM.
    /// </summary>
    public class PdmProject : PdmElement
    {
        private readonly ProjectList references = new ProjectList();

        internal PdmProject(MemoryPdmClient inClient, string inName, int inMinorRevisionId)
            : base(inMinorRevisionId)
        {
            Client = inClient;
            RootFolder = new PdmFolder(this, inName);
        }

        internal MemoryPdmClient Client { get; }

        /// <summary>
        /// Gets the project's top folder.
        /// </summary>
        public PdmFolder RootFolder { get; }

        /// <summary>
        /// Gets the projects this one references.
        /// </summary>
        public ProjectList GetReferencedProjects()
        {
            ProjectList projects = new ProjectList();
            projects.AddRange(references);
            return projects;
        }

        /// <summary>
        /// References another project, once.
        /// </summary>
        public void AddProjectReference(PdmProject inProject)
        {
            if (!references.Contains(inProject))
                references.Add(inProject);
        }
    }

    /// <summary>
    /// A list of projects.
    /// </summary>
    public class ProjectList : HostList.List<PdmProject>
    {
    }
}

namespace ZalsaNia.Kernel.TX.Pdm.Properties
{
    /// <summary>
    /// The definition of a PDM property.
    /// </summary>
    public interface IPdmPropertyDefinition
    {
        /// <summary>
        /// Gets the id.
        /// </summary>
        string Id { get; }
    }

    /// <summary>
    /// The property definitions every PDM has.
    /// </summary>
    public static class UniversalPropertyDefinitions
    {
        private class Definition : IPdmPropertyDefinition
        {
            public string Id { get; init; }
        }

        /// <summary>
        /// Gets the manufacturer part number.
        /// </summary>
        public static IPdmPropertyDefinition ManufacturerPartNumber { get; } = new Definition { Id = "ManufacturerPartNumber" };
    }

    /// <summary>
    /// A list of property definitions.
    /// </summary>
    public class PdmPropertyDefinitionList : HostList.List<IPdmPropertyDefinition>
    {
    }

    /// <summary>
    /// A search condition on one property.
    /// </summary>
    public class PdmPropertyFieldCondition
    {
        private readonly IPdmPropertyDefinition definition;
        private readonly PropertyOperator comparison;
        private readonly Property value;

        /// <summary>
        /// Initializes the condition: the property of inDefinition compared with inValue.
        /// </summary>
        public PdmPropertyFieldCondition(IPdmPropertyDefinition inDefinition, PropertyOperator inOperator, Property inValue)
        {
            definition = inDefinition;
            comparison = inOperator;
            value = inValue;
        }

        internal bool Matches(Dictionary<string, Property> inProperties)
        {
            Property property;
            return inProperties.TryGetValue(definition.Id, out property) && comparison == PropertyOperator.Equal && Equals(property.Data, value.Data);
        }
    }
}
