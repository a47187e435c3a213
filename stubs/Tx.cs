// Stand-in for the CAD host's document, property, unit, item and undo layer (ZalsaNia.Kernel.TX):
// the real one ships with the host, which is not on this machine. Only what the plug-in calls,
// done plainly.
using System;
using System.Collections.Generic;
using ZalsaNia.Kernel.SX.Collections;
using ZalsaNia.Kernel.TX.Pdm;

namespace ZalsaNia.Kernel.TX.Documents
{
    /// <summary>
    /// A document of the host.
    /// </summary>
    public interface IDocument
    {
        /// <summary>
        /// Gets the PDM that holds the document, or null.
        /// </summary>
        IPdmClient ManagingPdm { get; }

        /// <summary>
        /// Gets whether a PDM holds the document.
        /// </summary>
        bool IsManagedByPdm { get; }
    }

    /// <summary>
    /// A list of documents.
    /// </summary>
    public class DocumentList : ZalsaNia.Kernel.SX.Collections.Generic.List<IDocument>
    {
    }

    /// <summary>
    /// An importer of files into documents, as the host calls it.
    /// </summary>
    public interface IDocumentImporter
    {
        /// <summary>
        /// Gets the name of the file type.
        /// </summary>
        string FileTypeName { get; }

        /// <summary>
        /// Gets the file extensions of the file type.
        /// </summary>
        string[] FileExtensions { get; }

        /// <summary>
        /// True when inDocument can receive an inclusion of the file.
        /// </summary>
        bool CanInclude(IDocument inDocument);

        /// <summary>
        /// Tells whether the importer may run.
        /// </summary>
        bool IsValid();

        /// <summary>
        /// Tells whether the importer imports libraries.
        /// </summary>
        bool CanImportLibrary();

        /// <summary>
        /// Fills inOptions with the importer's options.
        /// </summary>
        void GetOptions(Dictionary<string, string> inOptions);

        /// <summary>
        /// Sets the importer's options.
        /// </summary>
        void SetOptions(Dictionary<string, string> inOptions);

        /// <summary>
        /// Imports the file into documents under inPdmContainer.
        /// </summary>
        DocumentList Import(string inFullName, INodeObject inPdmContainer, bool inSaveDocuments, Dictionary<string, string> inOptions, StringList outLog, DocumentList outBadDocuments);

        /// <summary>
        /// Includes the file into inDocument.
        /// </summary>
        DocumentList Include(string inFullName, IDocument inDocument, Dictionary<string, string> inOptions, StringList outLog, DocumentList outBadDocuments);

        /// <summary>
        /// Imports a library folder.
        /// </summary>
        void ImportLibrary(string inFolderName);

        /// <summary>
        /// Reads the nodes of the file before an import.
        /// </summary>
        void ReadNodes(string inFullName, Dictionary<string, string> inOptions, StringList outLog);
    }

    /// <summary>
    /// The importers that the plug-ins registered.
    /// </summary>
    public static class DocumentImporterStore
    {
        private static readonly List<IDocumentImporter> importers = new List<IDocumentImporter>();

        /// <summary>
        /// Gets the registered importers.
        /// </summary>
        public static IReadOnlyList<IDocumentImporter> Importers => importers;

        /// <summary>
        /// Registers an importer.
        /// </summary>
        public static void AddImporter(IDocumentImporter inImporter)
        {
            importers.Add(inImporter);
        }
    }
}

namespace ZalsaNia.Kernel.TX.Properties
{
    /// <summary>
    /// A property value.
    /// </summary>
    public abstract class Property
    {
        internal abstract object Data { get; }
    }

    /// <summary>
    /// A text property.
    /// </summary>
    public class TextProperty : Property
    {
        /// <summary>
        /// Initializes the property with its value.
        /// </summary>
        public TextProperty(string inValue)
        {
            Value = inValue;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public string Value { get; }

        internal override object Data => Value;
    }

    /// <summary>
    /// An integer property.
    /// </summary>
    public class IntegerProperty : Property
    {
        /// <summary>
        /// Initializes the property with its value.
        /// </summary>
        public IntegerProperty(int inValue)
        {
            Value = inValue;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public int Value { get; }

        internal override object Data => Value;
    }

    /// <summary>
    /// A list of properties.
    /// </summary>
    public class PropertyList : ZalsaNia.Kernel.SX.Collections.Generic.List<Property>
    {
    }

    /// <summary>
    /// How a condition compares a property with its value.
    /// </summary>
    public enum PropertyOperator
    {
        /// <summary>
        /// The property equals the value.
        /// </summary>
        Equal
    }
}

namespace ZalsaNia.Kernel.TX.Units
{
    /// <summary>
    /// Kinds of units.
    /// </summary>
    public enum UnitType
    {
        /// <summary>
        /// Lengths.
        /// </summary>
        Length
    }

    /// <summary>
    /// A unit, known by its id.
    /// </summary>
    public class SimpleUnit
    {
        /// <summary>
        /// Initializes the unit with its id.
        /// </summary>
        public SimpleUnit(string inId)
        {
            Id = inId;
        }

        /// <summary>
        /// Gets the id, such as "Millimeter".
        /// </summary>
        public string Id { get; }
    }

    /// <summary>
    /// How the values of a unit type are shown.
    /// </summary>
    public class UnitFormat
    {
        /// <summary>
        /// Initializes the format with the id of its unit.
        /// </summary>
        public UnitFormat(string inUnitId)
        {
            UnitId = inUnitId;
        }

        /// <summary>
        /// Gets the id of the unit.
        /// </summary>
        public string UnitId { get; }
    }

    /// <summary>
    /// A document's unit formats, one per unit type.
    /// </summary>
    public class UnitsOptionSet
    {
        private readonly Dictionary<UnitType, UnitFormat> formats = new Dictionary<UnitType, UnitFormat>();

        /// <summary>
        /// Sets the format of the unit type.
        /// </summary>
        public void SetUnitFormat(UnitType inType, UnitFormat inFormat)
        {
            formats[inType] = inFormat;
        }

        /// <summary>
        /// Gets the format of the unit type, or null when none was set.
        /// </summary>
        public UnitFormat GetUnitFormat(UnitType inType)
        {
            UnitFormat format;
            return formats.TryGetValue(inType, out format) ? format : null;
        }
    }
}

namespace ZalsaNia.Kernel.TX.Items
{
    /// <summary>
    /// Names the operation that made an item.
    /// </summary>
    public class ItemOperationKey
    {
        /// <summary>
        /// Initializes the key with the operation's id.
        /// </summary>
        public ItemOperationKey(int inOperationId)
        {
            OperationId = inOperationId;
        }

        /// <summary>
        /// Gets the operation's id.
        /// </summary>
        public int OperationId { get; }
    }

    /// <summary>
    /// Names an item: the operation that made it and its level in that operation.
    /// </summary>
    public class ItemMonikerKey
    {
        /// <summary>
        /// Initializes the key for an item at the operation's top level.
        /// </summary>
        public ItemMonikerKey(ItemOperationKey inOperationKey)
            : this(0, inOperationKey)
        {
        }

        /// <summary>
        /// Initializes the key for an item at the given level.
        /// </summary>
        public ItemMonikerKey(int inLevelKey, ItemOperationKey inOperationKey)
        {
            LevelKey = inLevelKey;
            OperationKey = inOperationKey;
        }

        /// <summary>
        /// Gets the level.
        /// </summary>
        public int LevelKey { get; }

        /// <summary>
        /// Gets the operation.
        /// </summary>
        public ItemOperationKey OperationKey { get; }
    }
}

namespace ZalsaNia.Kernel.TX.Undo
{
    /// <summary>
    /// Switches the undo manager off while it lives.
    /// </summary>
    public class NewUndoManagerDeactivation : IDisposable
    {
        /// <summary>
        /// Switches the undo manager on again.
        /// </summary>
        public void Dispose()
        {
            // The stand-in host keeps no undo history, so there is nothing to switch back on.
        }
    }
}
