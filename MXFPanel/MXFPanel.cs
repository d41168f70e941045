using System.IO;
using System.Reflection;

using Autodesk.Revit.UI;

namespace MXFExport
{
  /// <summary>
  /// The application the host loads from MXFPanel.addin: it adds the button that runs the export
  /// command from the MXFExport.dll installed beside this assembly.
  /// </summary>
  public class MXFPanel : IExternalApplication
  {
    public Result OnStartup( UIControlledApplication application )
    {
      string folder = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
      RibbonPanel panel = application.CreateRibbonPanel( "MXF Export" );
      PushButtonData button = new PushButtonData( "MXFExport", "MXF Export", Path.Combine( folder, "MXFExport.dll" ), "MXFExport.MXFExport" );
      panel.AddItem( button );
      return Result.Succeeded;
    }

    public Result OnShutdown( UIControlledApplication application )
    {
      return Result.Succeeded;
    }
  }
}
