// Stand-in for the Revit host's add-in utility (RevitAddInUtility.dll): the installed versions and
// the .addin manifest the host reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.RevitAddIns
{
  public class RevitProduct
  {
    public string Name { get; internal set; }
    public string AllUsersAddInFolder { get; internal set; }
  }

  public static class RevitProductUtility
  {
    /// <summary>
    /// One product per folder under the add-ins root (REVIT_ADDINS, else the host's folder under
    /// CommonApplicationData), in name order.
    /// </summary>
    public static List<RevitProduct> GetAllInstalledRevitProducts()
    {
      // In this stub the products are only the subfolders of REVIT_ADDINS or of the common add-ins
      // folder, each named after its folder; the real utility lists the Revit products installed
      // on the machine.
      string root = Environment.GetEnvironmentVariable("REVIT_ADDINS");
      if (string.IsNullOrEmpty(root))
      {
        root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk", "Revit", "Addins");
      }
      if (!Directory.Exists(root))
      {
        return new List<RevitProduct>();
      }
      return Directory.GetDirectories(root).OrderBy(d => d, StringComparer.Ordinal)
        .Select(d => new RevitProduct { Name = "Autodesk Revit " + Path.GetFileName(d), AllUsersAddInFolder = d }).ToList();
    }
  }

  public class RevitAddInApplication
  {
    public RevitAddInApplication(string name, string assembly, Guid addInId, string fullClassName, string vendorId)
    {
      Name = name;
      Assembly = assembly;
      AddInId = addInId;
      FullClassName = fullClassName;
      VendorId = vendorId;
    }

    public string Name { get; set; }
    public string Assembly { get; set; }
    public Guid AddInId { get; set; }
    public string FullClassName { get; set; }
    public string VendorId { get; set; }
  }

  public class RevitAddInManifest
  {
    public List<RevitAddInApplication> AddInApplications { get; } = new List<RevitAddInApplication>();

    public void SaveAs(string manifestFile)
    {
      new XDocument(new XElement("RevitAddIns", AddInApplications.Select(a => new XElement("AddIn", new XAttribute("Type", "Application"),
        new XElement("Name", a.Name), new XElement("Assembly", a.Assembly), new XElement("AddInId", a.AddInId.ToString()),
        new XElement("FullClassName", a.FullClassName), new XElement("VendorId", a.VendorId))))).Save(manifestFile);
    }
  }
}
