/*
 * Stand-in for the host's XML serializer utility, on XmlSerializer.
 */
using System.IO;
using System.Xml.Serialization;

namespace Evritra.Modern.Utilities.Services
{
    public static class Serializer
    {
        public static T Deserialize<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
