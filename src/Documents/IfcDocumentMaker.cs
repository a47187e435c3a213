using System.Collections.Generic;

using ZalsaNia.Cad.Design.DB.Documents;
using ZalsaNia.Cad.Interop.Kernel.DB.Documents;
using ZalsaNia.Kernel.G;
using ZalsaNia.Kernel.SX.Globalization;
using ZalsaNia.Kernel.TX.Pdm;
using ZalsaNia.Kernel.TX.Pdm.Elements;
using ZalsaNia.Kernel.TX.Pdm.Properties;
using ZalsaNia.Kernel.TX.Properties;
using ZalsaNia.Kernel.TX.Undo;

namespace ZalsaNia.Cad.Interop.Revit.DB.Documents
{
  /// <summary>
  /// Provides design and functions documents for Ifc part for instance, 
  /// here for Revit back importer
  /// </summary>
  class IfcDocumentMaker
  {
    #region Private members

    /// <summary>
    /// pdm Client
    /// </summary>
    private IPdmClient pdmClient;

    /// <summary>
    /// Particular folder in data base
    /// </summary>
    private INodeObject pdmContainer;
    
    /// <summary>
    /// Particular property for data base
    /// </summary>
    private IPdmPropertyDefinition manufacturerPartNumberDef;

    /// <summary>
    /// flag for reference creation
    /// </summary>
    private bool isIfcLibraryReferenced;

    /// <summary>
    /// Dictionary of template
    /// </summary>
    private IDictionary<string, DocumentTemplate> templates;

    #endregion Private members

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="inServer">pdmClient</param>
    /// <param name="inPdmContainer">pdmContainer</param>
    public IfcDocumentMaker(IPdmClient inServer, INodeObject inPdmContainer)
    {
      // Reading client and container
      pdmClient = inServer;
      pdmContainer = inPdmContainer;
      // Stays false when the client or container is null, so GetTemplate then never searches for a
      // function document.
      isIfcLibraryReferenced = false;
      templates = new Dictionary<string, DocumentTemplate>();

      // Reading function documents
      if (pdmClient != null && pdmContainer != null)
      {
        // Search all project with reference to ifc move in function
        manufacturerPartNumberDef = pdmClient.FindPropertyDefinition(UniversalPropertyDefinitions.ManufacturerPartNumber.Id);
        // Only the container project's referenced projects are checked, each through its last
        // valid minor revision.
        ProjectList projects = pdmContainer.Project.GetReferencedProjects();
        for (int i = 0; i < projects.Count; ++i)
        {
          // Research Name of special attribution for link with Ifc shared schemas project
          TextProperty pr = pdmClient.GetDocumentProperty(projects[i].GetLastValidMinorRevision().MinorRevisionId, manufacturerPartNumberDef) as TextProperty;
          // Exact, case-sensitive match on the manufacturer part number. The first matching
          // project ends the scan.
          if (pr != null && pr.Value == "Ifc Shared Schemas")
          {
            // Flaging to true 
            isIfcLibraryReferenced = true;
            break;
          }
        }
      }
    }

    #region Document maker link with function

    /// <summary>
    /// Creates new design assembly document for a new "function based" instance
    /// </summary>
    public AssemblyDocument NewAssemblyDocument(string inIfcFunctionName)
    {
      // Stays null when creation or opening fails, so callers must handle a null result.
      AssemblyDocument newPart = null;

      // Retrieving "function based" design assembly template
      DocumentTemplate template = GetTemplate(inIfcFunctionName);

      // Create new design assembly document
      IDocumentItem creation = ImporterTools.CreateAssemblyDocument(template.ContainerFolder);
      if (creation != null)
      {
        newPart = creation.OpenLastValidMinorRevisionDocument() as AssemblyDocument;
        if (newPart != null)
        {
          // The working stage is set to modeling before the provided function is added to the new
          // document.
          newPart.WorkingStageOperation = newPart.ModelingStageOperation;

          // Add provided function
          if (template.FunctionDocument != null)
          {
            // Runs only when GetTemplate found a function document; otherwise the assembly is
            // created without a provided function.
            new ZalsaNia.Kernel.DB.Functions.ProvidedFunctionCreation(newPart, 0, template.FunctionDocument.PublishingsFolderEntity, template.FunctionDocument.ProvidedFunctionsFolderEntity).Create( );
          }
        }
      }

      return newPart;
    }

    /// <summary>
    /// Creates new design part document for a new "function based" instance
    /// </summary>
    public PartDocument NewPartDocument(string inIfcFunctionName)
    {
      // Stays null when creation or opening fails, so callers must handle a null result.
      PartDocument newDoc = null;

      // Retrieving "function based" design part template
      DocumentTemplate template = GetTemplate(inIfcFunctionName);

      // Create new design part document
      IDocumentItem creation = ImporterTools.CreatePartDocument(template.ContainerFolder);
      if (creation != null)
      {
        newDoc = creation.OpenLastValidMinorRevisionDocument() as PartDocument;
        if (newDoc != null)
        {
          // The working stage is set to modeling before the provided function is added to the new
          // document.
          newDoc.WorkingStageOperation = newDoc.ModelingStageOperation;

          // Add provided function
          if (template.FunctionDocument != null)
          {
            // Runs only when GetTemplate found a function document; otherwise the part is created
            // without a provided function.
            new ZalsaNia.Kernel.DB.Functions.ProvidedFunctionCreation(newDoc, 0, template.FunctionDocument.PublishingsFolderEntity, template.FunctionDocument.ProvidedFunctionsFolderEntity).Create( );
          }
        }
      }

      return newDoc;
    }
    #endregion Document maker link with function


    #region private member

    /// <summary>
    /// Internal structure used to keep template information into templates dictionary.
    /// </summary>
    private struct DocumentTemplate
    {
      /// <summary>
      /// Sets or gets the retrieved masterModel document used to generate the Ifc masterModel.
      /// </summary>
      public ZalsaNia.Kernel.DB.Documents.Document FunctionDocument;

      /// <summary>
      /// Sets or gets the pdm folder used to contains Ifc document's templates.
      /// </summary>
      public INodeObject ContainerFolder;
    }

    /// <summary>
    /// Retrieves template corresponding to the given instance of entity.
    /// </summary>
    /// <param name="inIfcType">Ifc type of the sought entity</param>
    /// <returns>The retrieved design document template</returns>
    private DocumentTemplate GetTemplate(string inIfcType)
    {
      DocumentTemplate template = new DocumentTemplate( );
      template.FunctionDocument = null;
      // These defaults survive only when the type is null or empty. Such documents go straight
      // into the container and are not cached.
      template.ContainerFolder = pdmContainer;

      // On a miss, TryGetValue resets template to default, clearing ContainerFolder. That is why
      // the folder is assigned again below.
      if (!string.IsNullOrEmpty(inIfcType) && !templates.TryGetValue(inIfcType, out template))
      {
        // Create a SubFolder in the current container
        template.ContainerFolder = pdmContainer.AddFolder(new LocalizableString(inIfcType), true);

        // Check if referenced project of the current document exist in database
        if (isIfcLibraryReferenced)
        {
          // Create constrains for search function
          ZalsaNia.Kernel.TX.Properties.PropertyList properties = new PropertyList( );
          PdmPropertyDefinitionList propertyDefinitions = new PdmPropertyDefinitionList( );
          // The searched value is the type with a prefix, e.g. "IfcWall" becomes "IFC.IfcWall".
          TextProperty name = new TextProperty("IFC." + inIfcType);
          PdmPropertyFieldCondition condition = new PdmPropertyFieldCondition(manufacturerPartNumberDef, ZalsaNia.Kernel.TX.Properties.PropertyOperator.Equal, name);

          // Search function in data base
          ZalsaNia.Kernel.SX.Collections.Generic.List<IMinorRevisionData> minorRevisionSearchInfo = null;
          ZalsaNia.Kernel.SX.Collections.Generic.List<IData> results = null;
          // Only the last non-obsolete major revisions are searched, with at most 1000 results
          // returned.
          pdmClient.SearchRevisionWithProperties(condition, propertyDefinitions, null, true, properties, true, null, RevisionFilter.LastNotObsoleteMajorRevision, System.Threading.Thread.CurrentThread.CurrentUICulture, 1000, ref minorRevisionSearchInfo, ref results);

          // Link project with data base information
          ZalsaNia.Kernel.TX.Pdm.IDocumentItem functionItem = null;
          for (int i = 0; i < minorRevisionSearchInfo.Count; ++i)
          {
            // The first revision that resolves to a document item wins. Later matches are ignored.
            functionItem = pdmClient.SearchDocumentItem(minorRevisionSearchInfo[i].MinorRevisionId);
            if (functionItem != null)
            {
              // The library project is referenced before its document is opened as the function
              // source.
              pdmContainer.Project.AddProjectReference(functionItem.Project);
              template.FunctionDocument = functionItem.OpenLastValidMinorRevisionDocument( ) as ZalsaNia.Kernel.DB.Documents.Document;
              break;
            }
          }
        }

        // Caches the result even when no function was found, so each type gets one subfolder and
        // one search per maker.
        templates.Add(inIfcType, template);
      }

      return template;

    }
    #endregion private member
  }
}
