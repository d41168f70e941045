using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
  /// <summary>
  /// The example host: opens the small model, loads and starts the applications that the .addin
  /// manifests in a version's add-ins folder name, and runs each of their push buttons' commands on
  /// the model.
  /// </summary>
  static class Program
  {
    [STAThread]
    static int Main(string[] args)
    {
      if (args.Length != 1)
      {
        Console.Error.WriteLine("usage: RevitHost.exe <add-ins folder of a version>");
        return 2;
      }

      Model model = new Model(Path.Combine(Environment.CurrentDirectory, "model.rvt"));
      UIControlledApplication host = new UIControlledApplication();
      List<IExternalApplication> applications = new List<IExternalApplication>();
      foreach (string manifest in Directory.GetFiles(args[0], "*.addin"))
      {
        foreach (XElement addIn in XDocument.Load(manifest).Root.Elements("AddIn").Where(a => (string)a.Attribute("Type") == "Application"))
        {
          IExternalApplication application = (IExternalApplication)Create((string)addIn.Element("Assembly"), (string)addIn.Element("FullClassName"));
          applications.Add(application);
          Console.WriteLine("{0}: OnStartup {1}", (string)addIn.Element("Name"), application.OnStartup(host));
        }
      }

      foreach (PushButtonData button in host.Panels.SelectMany(p => p.Items).OfType<PushButtonData>())
      {
        string message = "";
        IExternalCommand command = (IExternalCommand)Create(button.AssemblyName, button.ClassName);
        Console.WriteLine("{0}: {1}", button.Text, command.Execute(model.CommandData(), ref message, new ElementSet()));
      }

      applications.ForEach(a => a.OnShutdown(host));
      return 0;
    }

    /// <summary>
    /// Manifests name Windows paths: here a backslash separates folders.
    /// </summary>
    static object Create(string assemblyPath, string className)
    {
      return Assembly.LoadFrom(assemblyPath.Replace('\\', '/')).CreateInstance(className);
    }
  }
}
