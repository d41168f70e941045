using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using RenviNix.MXF;

namespace MXFExport.Tests
{
  /// <summary>
  /// Reads an exchange file back: the IV is its first 16 bytes, the rest is the cipher text.
  /// </summary>
  static class MXFFile
  {
    public static byte[] Decrypt( byte[] file )
    {
      using ( Aes aes = Aes.Create() )
      {
        aes.Key = MXFFactory.Key;
        aes.IV = file.Take( 16 ).ToArray();
        using ( ICryptoTransform decryptor = aes.CreateDecryptor() )
        {
          return decryptor.TransformFinalBlock( file, 16, file.Length - 16 );
        }
      }
    }

    public static XDocument Load( string fileName )
    {
      using ( MemoryStream stream = new MemoryStream( Decrypt( File.ReadAllBytes( fileName ) ) ) )
      {
        return XDocument.Load( stream );
      }
    }

    public static string TempName( string name )
    {
      return Path.Combine( Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString( "N" ) );
    }
  }
}
