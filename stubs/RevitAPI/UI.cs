// Stand-in for the Revit host API (RevitAPI.dll): the host's application and UI objects that an
// add-in is handed, and the ribbon it adds to.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes
{
  public enum TransactionMode { Manual, ReadOnly }

  public enum JournalingMode { NoCommandData, UsingCommandData }

  [AttributeUsage(AttributeTargets.Class)]
  public class TransactionAttribute : Attribute
  {
    public TransactionAttribute(TransactionMode mode) { Mode = mode; }

    public TransactionMode Mode { get; private set; }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class JournalingAttribute : Attribute
  {
    public JournalingAttribute(JournalingMode mode) { Mode = mode; }

    public JournalingMode Mode { get; private set; }
  }
}

namespace Autodesk.Revit.Creation
{
  public class Application
  {
    public Options NewGeometryOptions() { return new Options(); }
  }

  public class Document
  {
  }
}

namespace Autodesk.Revit.ApplicationServices
{
  public class Application
  {
    public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();
  }
}

namespace Autodesk.Revit.UI
{
  /// <summary>
  /// Here Succeeded is 0, Failed 1 and Cancelled 2; in Revit, Failed is -1, Succeeded 0 and
  /// Cancelled 1.
  /// </summary>
  public enum Result { Succeeded, Failed, Cancelled }

  public interface IExternalCommand
  {
    Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
  }

  public interface IExternalApplication
  {
    Result OnStartup(UIControlledApplication application);
    Result OnShutdown(UIControlledApplication application);
  }

  public class UIDocument
  {
    public UIDocument(Autodesk.Revit.DB.Document document) { Document = document; }

    public Autodesk.Revit.DB.Document Document { get; private set; }
  }

  public class UIApplication
  {
    public UIApplication(Autodesk.Revit.ApplicationServices.Application application, UIDocument activeUIDocument)
    {
      Application = application;
      ActiveUIDocument = activeUIDocument;
    }

    public Autodesk.Revit.ApplicationServices.Application Application { get; private set; }
    public UIDocument ActiveUIDocument { get; private set; }
  }

  public class ExternalCommandData
  {
    public ExternalCommandData(UIApplication application) { Application = application; }

    public UIApplication Application { get; private set; }
  }

  public class UIControlledApplication
  {
    /// <summary>
    /// The panels the add-ins added, for the host to show.
    /// </summary>
    public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();

    /// <summary>
    /// A second panel with a name already used is kept here alongside the first; Revit refuses it
    /// with an exception.
    /// </summary>
    public RibbonPanel CreateRibbonPanel(string panelName)
    {
      RibbonPanel panel = new RibbonPanel(panelName);
      Panels.Add(panel);
      return panel;
    }
  }

  public class RibbonPanel
  {
    internal RibbonPanel(string name) { Name = name; }

    public string Name { get; private set; }
    public List<RibbonItemData> Items { get; } = new List<RibbonItemData>();

    public RibbonItem AddItem(RibbonItemData itemData)
    {
      Items.Add(itemData);
      return new RibbonItem { Name = itemData.Name };
    }
  }

  public class RibbonItem
  {
    public string Name { get; internal set; }
  }

  public class RibbonItemData
  {
    public string Name { get; protected set; }
    public string Text { get; set; }
  }

  /// <summary>
  /// A button that runs the IExternalCommand className from the assembly at assemblyName.
  /// </summary>
  public class PushButtonData : RibbonItemData
  {
    public PushButtonData(string name, string text, string assemblyName, string className)
    {
      Name = name;
      Text = text;
      AssemblyName = assemblyName;
      ClassName = className;
    }

    public string AssemblyName { get; private set; }
    public string ClassName { get; private set; }
  }
}
