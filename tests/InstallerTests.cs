/*
 * Tests the installer, the install dialog and the ribbon panel. Install steps need a program
 * folder to copy from, so RunInstall starts this test assembly under mono as a separate process,
 * with REVIT_ADDINS pointing at a temporary folder of version subfolders. In that process Main
 * calls the installer's non-public static steps by reflection and reports through its exit code
 * and output. The caller reads the two joined into one string, such as "0" for success or
 * "1FileNotFoundException".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.UI;
using LormeNix.MXFExport;
using Xunit;

namespace MXFExport.Tests
{
  public class InstallerTests
  {
    /// <summary>
    /// Listed in ordinal order so it can be compared directly with a sorted directory listing.
    /// </summary>
    static readonly string[] SevenFiles = { "GeometryEA.dll", "MXFExport.dll", "MXFExport.ico", "MXFLibrary.dll", "MXFPanel.dll", "mnlmod.dll", "mnlps.dll" };

    /// <summary>
    /// The installer copies from the folder its program was started from, so its steps run in a
    /// process started from a folder: "MXFExport.Tests.exe installPath" writes the manifest for the
    /// first version and copies the files, as Main does after Install.
    /// </summary>
    public static int Main( string[] args )
    {
      // The type is reached through InstallForm's assembly because it is not referenced by name
      // here.
      Type installer = typeof( InstallForm ).Assembly.GetType( "LormeNix.MXFExport.MXFExportInstall" );
      try
      {
        installer.GetMethod( "WriteApplicationManifestFile", BindingFlags.NonPublic | BindingFlags.Static ).Invoke( null, new object[] { 0, args[0] } );
        installer.GetMethod( "InstallFiles", BindingFlags.NonPublic | BindingFlags.Static ).Invoke( null, new object[] { args[0] } );
        return 0;
      }
      catch ( TargetInvocationException e )
      {
        // Reflection wraps what the step threw, so the inner exception's type name is printed; an
        // exception outside Invoke, such as a missing argument, is not caught.
        Console.Write( e.InnerException.GetType().Name );
        return 1;
      }
    }

    static string RunInstall( string programFolder, string addInsRoot, string installPath )
    {
      ProcessStartInfo start = new ProcessStartInfo( "mono", Path.Combine( programFolder, "MXFExport.Tests.exe" ) + " " + installPath );
      start.UseShellExecute = false;
      start.RedirectStandardOutput = true;
      // The installer's own paths use backslashes.
      start.EnvironmentVariables["MONO_IOMAP"] = "all";
      // The stub add-in utility reads this variable, so each test controls which versions exist.
      start.EnvironmentVariables["REVIT_ADDINS"] = addInsRoot;
      using ( Process process = Process.Start( start ) )
      {
        // Output is read to the end before waiting, so a full pipe cannot block the child while
        // the parent waits for it.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return process.ExitCode + output;
      }
    }

    static string AddInsRootWithVersions( params string[] versions )
    {
      string root = MXFFile.TempName( "addins" );
      foreach ( string version in versions )
      {
        Directory.CreateDirectory( Path.Combine( root, version ) );
      }
      return root;
    }

    [Fact]
    public void InstallWritesTheManifestAndCopiesTheSevenFiles()
    {
      string root = AddInsRootWithVersions( "2024", "2025" );
      string installPath = MXFFile.TempName( "install" );

      // Exit code 0 and nothing printed.
      Assert.Equal( "0", RunInstall( AppDomain.CurrentDomain.BaseDirectory, root, installPath ) );

      // Version 0 is the first folder in ordinal order, 2024, so only it gets a manifest.
      XElement addIn = XDocument.Load( Path.Combine( root, "2024", "MXFPanel.addin" ) ).Root.Element( "AddIn" );
      Assert.Equal( "Application", (string)addIn.Attribute( "Type" ) );
      // The assembly path is joined with a backslash, whatever the host platform.
      Assert.Equal( installPath + "\\MXFPanel.dll", (string)addIn.Element( "Assembly" ) );
      Assert.Equal( "MXFExport.MXFPanel", (string)addIn.Element( "FullClassName" ) );
      Assert.False( File.Exists( Path.Combine( root, "2025", "MXFPanel.addin" ) ) );
      Assert.Equal( SevenFiles, Directory.GetFiles( installPath ).Select( Path.GetFileName ).OrderBy( n => n, StringComparer.Ordinal ) );
    }

    [Fact]
    public void MissingSourceFileStopsTheInstall()
    {
      string programFolder = MXFFile.TempName( "installer" );
      Directory.CreateDirectory( programFolder );
      // The program folder holds every file except mnlmod.dll.
      foreach ( string file in new[] { "MXFExport.Tests.exe", "MXFExportInstall.exe", "RevitAddInUtility.dll" }.Concat( SevenFiles.Where( f => f != "mnlmod.dll" ) ) )
      {
        File.Copy( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, file ), Path.Combine( programFolder, file ) );
      }
      string installPath = MXFFile.TempName( "install" );

      Assert.Equal( "1FileNotFoundException", RunInstall( programFolder, AddInsRootWithVersions( "2024" ), installPath ) );
      // Three of the six present files are copied before the missing one raises, and the rest are
      // left uncopied: the install stops rather than skipping the file.
      Assert.Equal( new[] { "GeometryEA.dll", "MXFExport.dll", "MXFLibrary.dll" }, Directory.GetFiles( installPath ).Select( Path.GetFileName ).OrderBy( n => n, StringComparer.Ordinal ) );
    }

    [Fact]
    public void InstallFormNeedsAVersionAndReturnsTheChosenOneAndPath()
    {
      using ( InstallForm form = new InstallForm() )
      {
        // With no version to choose, SetValues throws.
        Assert.Throws<ArgumentOutOfRangeException>( () => form.SetValues( new List<string>(), "C:\\MXFExport" ) );
      }
      using ( InstallForm form = new InstallForm() )
      {
        form.SetValues( new List<string> { "Autodesk Revit 2024", "Autodesk Revit 2025" }, "/opt/MXFExport" );
        int index = -1;
        string path = null;
        // Without user input, the first version stays selected and the path comes back unchanged.
        form.GetValues( ref index, ref path );
        Assert.Equal( 0, index );
        Assert.Equal( "/opt/MXFExport", path );
      }
    }

    [Fact]
    public void MXFPanelAddsOneButtonThatRunsTheExportCommandBesideIt()
    {
      UIControlledApplication host = new UIControlledApplication();

      Assert.Equal( Result.Succeeded, new MXFPanel().OnStartup( host ) );

      PushButtonData button = Assert.IsType<PushButtonData>( host.Panels.Single().Items.Single() );
      // The command assembly is looked for beside the panel's own assembly.
      Assert.Equal( Path.Combine( Path.GetDirectoryName( typeof( MXFPanel ).Assembly.Location ), "MXFExport.dll" ), button.AssemblyName );
      Assert.Equal( "MXFExport.MXFExport", button.ClassName );
      // Loading that path and creating the class proves the button really points at an external
      // command.
      Assert.IsAssignableFrom<IExternalCommand>( Assembly.LoadFrom( button.AssemblyName ).CreateInstance( button.ClassName ) );
    }
  }
}
