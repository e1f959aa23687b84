// Stand-in for the ArcGIS portal's reading of a published file geodatabase: its feature classes and tables with their fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace PortalStandIn
{
    /// <summary>
    /// Reads the dataset definitions (XML) kept in the GDB_Items system table (a00000004) of a zipped
    /// file geodatabase. The .gdbtablx index gives the offset of every live row; each row holds the
    /// definition as plain text. Feature classes become layers 0..n-1 and tables follow, as a hosted
    /// feature service numbers them.
    /// </summary>
    internal static class FileGdbSchema
    {
        internal static List<HostedLayer> Read(byte[] zip, bool lowerCaseNames)
        {
            byte[] table, index;
            using (ZipArchive archive = new ZipArchive(new MemoryStream(zip)))
            {
                table = Entry(archive, "a00000004.gdbtable");
                index = Entry(archive, "a00000004.gdbtablx");
            }
            int rowCount = BitConverter.ToInt32(index, 8);
            int offsetSize = BitConverter.ToInt32(index, 12);
            List<HostedLayer> featureClasses = new List<HostedLayer>();
            List<HostedLayer> tables = new List<HostedLayer>();
            for (int row = 0; row < rowCount; row++)
            {
                long offset = 0;
                for (int b = offsetSize - 1; b >= 0; b--)
                {
                    offset = (offset << 8) | index[16 + row * offsetSize + b];
                }
                if (offset == 0)
                {
                    continue; // deleted row
                }
                string text = Encoding.UTF8.GetString(table, (int)offset + 4, BitConverter.ToInt32(table, (int)offset));
                Match definition = Regex.Match(text, @"<(typens:|)(DEFeatureClassInfo|DETableInfo)[\s>].*?</\1\2>", RegexOptions.Singleline);
                if (!definition.Success)
                {
                    continue;
                }
                XElement root = XElement.Parse(definition.Value);
                HostedLayer layer = new HostedLayer { Name = Child(root, "Name"), GeometryType = Child(root, "ShapeType") };
                foreach (XElement field in root.Descendants().Where(e => e.Name.LocalName == "GPFieldInfoEx"))
                {
                    string type = Child(field, "FieldType");
                    string name = Child(field, "Name");
                    if (type == "esriFieldTypeGeometry")
                    {
                        continue;
                    }
                    // A GlobalID written as a GUID or text field by other tools is taken as the GlobalID.
                    type = name.Equals("GlobalID", StringComparison.OrdinalIgnoreCase) ? "esriFieldTypeGlobalID" : type;
                    layer.Fields.Add(new HostedField { Name = lowerCaseNames ? name.ToLowerInvariant() : name, Type = type, Alias = Child(field, "AliasName") ?? name });
                }
                // Hosted layers always carry an object id and a GlobalID.
                if (layer.ObjectIdField == null)
                {
                    layer.Fields.Insert(0, new HostedField { Name = lowerCaseNames ? "objectid" : "OBJECTID", Type = "esriFieldTypeOID", Alias = "OBJECTID" });
                }
                if (layer.GlobalIdField == null)
                {
                    layer.Fields.Add(new HostedField { Name = lowerCaseNames ? "globalid" : "GlobalID", Type = "esriFieldTypeGlobalID", Alias = "GlobalID" });
                }
                (layer.GeometryType == null ? tables : featureClasses).Add(layer);
            }
            List<HostedLayer> layers = featureClasses.Concat(tables).ToList();
            for (int i = 0; i < layers.Count; i++)
            {
                layers[i].Id = i;
            }
            return layers;
        }

        private static byte[] Entry(ZipArchive archive, string name)
        {
            ZipArchiveEntry entry = archive.Entries.FirstOrDefault(e => e.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidDataException("The file is not a zipped file geodatabase: " + name + " is missing.");
            using (Stream stream = entry.Open())
            {
                MemoryStream buffer = new MemoryStream();
                stream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        private static string Child(XElement element, string name)
        {
            return element.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
        }
    }
}
