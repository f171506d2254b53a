// Stand-in for Gibbed.Dunia2's binary object to XML conversion (the library is not served by
// any registry): every object becomes <object hash="XXXXXXXX">, every field
// <field hash="XXXXXXXX"> whose text is the field's bytes in hex, in file order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Gibbed.Dunia2.FileFormats;

namespace Gibbed.Dunia2.ConvertBinaryObject
{
    public static class Exporting
    {
        public static void Export(Stream output, BinaryObjectFile bof)
        {
            new XDocument(ToElement(bof.Root)).Save(output);
        }

        private static XElement ToElement(BinaryObject obj)
        {
            XElement element = new XElement("object", new XAttribute("hash", obj.NameHash.ToString("X8")));
            foreach (KeyValuePair<uint, byte[]> field in obj.Fields)
            {
                element.Add(new XElement("field", new XAttribute("hash", field.Key.ToString("X8")), Convert.ToHexString(field.Value)));
            }
            foreach (BinaryObject child in obj.Children)
            {
                element.Add(ToElement(child));
            }
            return element;
        }
    }
}
