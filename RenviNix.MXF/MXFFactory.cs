/*
 * Turns a Document into indented UTF-8 XML by reflection and writes it to a file, optionally
 * AES-encrypted in CBC mode. WriteValue recurses from the root element: collections become one
 * child element per entry, strings, enums, primitives and points become attributes or text, an
 * Item under a property ending in Ref that some collection holds becomes its Id, and any other
 * object is nested whole.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using RenviNix.Geometry;

namespace RenviNix.MXF
{
	public static class MXFFactory
	{
		/// <summary>
		/// The exchange format's own AES key; an encrypted file is the IV followed by the cipher text.
		/// </summary>
		internal static readonly byte[] Key = Encoding.ASCII.GetBytes("LormeNix-MXF-Exchange-Format-256");

		public static Document CreateDocument()
		{
			return new Document();
		}

		public static void WriteDocumentToFile(string fileName, Document document, bool overwrite, bool encrypt)
		{
			// Checked before serializing, so with overwrite false an existing file is never opened
			// or changed.
			if (!overwrite && File.Exists(fileName))
			{
				throw new IOException("The file " + fileName + " already exists.");
			}

			byte[] bytes;
			using (MemoryStream stream = new MemoryStream())
			{
				// No byte-order mark. The writer is disposed before ToArray, which flushes its
				// buffered output into the stream.
				using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
				{
					WriteValue(writer, "Document", document);
				}
				bytes = stream.ToArray();
			}

			if (encrypt)
			{
				using (Aes aes = Aes.Create())
				{
					aes.Key = Key;
					aes.Mode = CipherMode.CBC;
					// A new random IV for each file, which is why it is stored in front of the
					// cipher text; the default PKCS7 padding lets TransformFinalBlock take any
					// length.
					aes.GenerateIV();
					using (ICryptoTransform encryptor = aes.CreateEncryptor())
					{
						byte[] cipher = encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
						bytes = new byte[aes.IV.Length + cipher.Length];
						aes.IV.CopyTo(bytes, 0);
						cipher.CopyTo(bytes, aes.IV.Length);
					}
				}
			}

			File.WriteAllBytes(fileName, bytes);
		}

		/// <summary>
		/// Writes value as the element name: a collection as one child per entry, anything else with
		/// its simple properties as attributes and the rest as child elements named after the property.
		/// </summary>
		private static void WriteValue(XmlWriter writer, string name, object value)
		{
			writer.WriteStartElement(name);
			// No string reaches here, so its characters are never enumerated: simple entries are
			// written as text elements and simple properties as attributes before any recursion.
			IEnumerable entries = value as IEnumerable;
			if (entries != null)
			{
				foreach (object entry in entries)
				{
					if (IsSimple(entry))
					{
						writer.WriteElementString(entry.GetType().Name, Format(entry));
					}
					else
					{
						WriteValue(writer, entry.GetType().Name, entry);
					}
				}
			}
			else
			{
				Item item = value as Item;
				if (item != null)
				{
					writer.WriteAttributeString("Id", Format(item.Id));
				}

				PropertyInfo[] properties = value.GetType().GetProperties();
				object[] values = properties.Select(p => p.GetValue(value)).ToArray();
				for (int i = 0; i < properties.Length; i++)
				{
					if (properties[i].Name != "Id" && IsSimple(values[i]))
					{
						writer.WriteAttributeString(properties[i].Name, Format(values[i]));
					}
					else if (IsHeldRef(properties[i], values[i]))
					{
						writer.WriteAttributeString(properties[i].Name, Format(((Item)values[i]).Id));
					}
				}

				// A second pass because XmlWriter accepts attributes only before the element's
				// first child.
				for (int i = 0; i < properties.Length; i++)
				{
					PropertyInfo property = properties[i];
					object propertyValue = values[i];
					// Null properties are skipped in both passes, so an unset value leaves no
					// trace in the file.
					if (propertyValue == null || IsSimple(propertyValue) || IsHeldRef(property, propertyValue))
					{
						continue;
					}

					if (propertyValue is IEnumerable)
					{
						WriteValue(writer, property.Name, propertyValue);
					}
					else
					{
						// For example an unheld PositionRef becomes a PositionRef element wrapping
						// a Position element with its own Id.
						writer.WriteStartElement(property.Name);
						WriteValue(writer, propertyValue.GetType().Name, propertyValue);
						writer.WriteEndElement();
					}
				}
			}
			writer.WriteEndElement();
		}

		private static bool IsHeldRef(PropertyInfo property, object value)
		{
			Item item = value as Item;
			return item != null && item.Held && property.Name.EndsWith("Ref");
		}

		private static bool IsSimple(object value)
		{
			return value is string || value is Enum || value is Point2d || value is Point3d || (value != null && value.GetType().IsPrimitive);
		}

		private static string Format(object value)
		{
			Point2d point2d = value as Point2d;
			if (point2d != null)
			{
				return Format(point2d.X) + "," + Format(point2d.Y);
			}

			Point3d point3d = value as Point3d;
			if (point3d != null)
			{
				return Format(point3d.X) + "," + Format(point3d.Y) + "," + Format(point3d.Z);
			}

			// Invariant culture keeps a dot as the decimal mark, so 0.3048 never turns into 0,3048
			// and clashes with the comma between point coordinates.
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
