/*
 * Installs a Revit add-in. It lists the installed Revit products and lets the user choose one and
 * an install folder in a dialog. Only if the dialog returns OK does it write an add-in manifest
 * for that product and copy the add-in files into the folder. Any exception is shown in a message
 * box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Autodesk.RevitAddIns;

namespace LormeNix.MXFExport
{
  static class MXFExportInstall
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main()
    {
      try
      {
        List<RevitProduct> products = RevitProductUtility.GetAllInstalledRevitProducts();

        // Starts at the first product; GetValues takes it by ref and may replace it with the
        // chosen one.
        int index = 0;
        List<string> productNames = new List<string>();
        foreach(RevitProduct product in products )
        {
          productNames.Add(product.Name);
        }

        string installPath = "C:\\MXFExport";
        InstallForm form = new InstallForm();
        form.SetValues(productNames, installPath);
        if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
          form.GetValues(ref index, ref installPath);
          WriteApplicationManifestFile(index, installPath);
          InstallFiles(installPath);

          MessageBox.Show("Installation of the LormeNix MXF Export tool is complete.", "MXF Export");
        }
      }
      catch(Exception exc)
      {
        // Failures from the product scan, the dialog, the manifest or the file copying all end
        // here.
        MessageBox.Show("There was a problem with installation\n\n" + exc.Message);
      }
    }

    private static void InstallFiles(string installPath)
    {
      // Does nothing if the folder already exists.
      Directory.CreateDirectory(installPath);

      string sourcePath = System.Windows.Forms.Application.StartupPath;
      // Existing copies are overwritten, so running again replaces earlier files.
      bool forceOverrideExisting = true;

      File.Copy(sourcePath + @"\MXFExport.dll", installPath + @"\MXFExport.dll", forceOverrideExisting);
      File.Copy(sourcePath + @"\GeometryEA.dll", installPath + @"\GeometryEA.dll", forceOverrideExisting);
      File.Copy(sourcePath + @"\MXFLibrary.dll", installPath + @"\MXFLibrary.dll", forceOverrideExisting);
      File.Copy(sourcePath + @"\mnlmod.dll", installPath + @"\mnlmod.dll", forceOverrideExisting);
      File.Copy(sourcePath + @"\mnlps.dll", installPath + @"\mnlps.dll", forceOverrideExisting);
      File.Copy(sourcePath + @"\MXFPanel.dll", installPath + @"\MXFPanel.dll", forceOverrideExisting);
      File.Copy(sourcePath + @"\MXFExport.ico", installPath + @"\MXFExport.ico", forceOverrideExisting);    
    }

    private static void WriteApplicationManifestFile(int productIndex, string installPath)
    {
      RevitAddInManifest revitAddInManifest = new RevitAddInManifest();

      // A new GUID is made on every run.
      RevitAddInApplication revitAddInApplication = new RevitAddInApplication("MXFPanel", installPath + "\\MXFPanel.dll", Guid.NewGuid(), "MXFExport.MXFPanel", "XMPL");      
      revitAddInApplication.Name = "MXF Tools";
      revitAddInManifest.AddInApplications.Add(revitAddInApplication);

      // This is a fresh product list, so the index is right only if it comes back in the same
      // order as the list shown in the form.
      RevitProduct product = RevitProductUtility.GetAllInstalledRevitProducts()[productIndex];

      revitAddInManifest.SaveAs(product.AllUsersAddInFolder + "\\MXFPanel.addin");
    }
  }
}
