using System.IO;

namespace MXFExport
{
  /// <summary>
  /// The export's trace script file. It is created anew and shared, so that a later export can open
  /// the same path while this one still holds it.
  /// </summary>
  public class LispTrace
  {
    FileStream m_file;

    public LispTrace( string path )
    {
      m_file = new FileStream( path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete );
    }

    public void Close()
    {
      m_file.Close();
    }
  }
}
