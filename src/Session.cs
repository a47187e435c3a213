namespace ZalsaNia.Cad.Interop.Revit.DB
{
  /// <summary>
  /// Handling of the Revit interop session
  /// </summary>
  public static class Session
  {
    /// <summary>
    /// Starts the session by registering the Revit document importer
    /// </summary>
    public static void Start( )
    {
      // Registers one new importer each time Start is called, so calling it twice adds a second
      // instance.
      ZalsaNia.Kernel.TX.Documents.DocumentImporterStore.AddImporter(new ZalsaNia.Cad.Interop.Revit.DB.Documents.RevitDocumentImporter( ));
    }
  }
}
