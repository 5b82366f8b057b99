/*
 * Describes the XML shape of the messaging configuration: a MessagingSettings root holding a
 * CategoryList of Category elements, each with its values as XML attributes. PreferencesManager
 * deserializes the configuration into these types and keeps the categories whose AppId matches the
 * requested app.
 */
using System.Xml.Serialization;

namespace Evritra.Vantage.Installer.Model
{
    [XmlRoot(ElementName = "MessagingSettings")]
    public class AddinConfiguration
    {
        [XmlArray("CategoryList")]
        [XmlArrayItem("Category")]
        public Category[] CategoryList { get; set; }
    }

    public sealed class Category
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to build instances while reading.
        /// </summary>
        public Category() { }

        public Category(string id, string appId, string sessionDuration, string perSession, string sessionSpacing)
        {
            CategoryId = id;
            AppId = appId;
            SessionDuration = sessionDuration;
            PerSession = perSession;
            SessionSpacing = sessionSpacing;
        }

        [XmlAttribute(AttributeName = "id")]
        public string CategoryId { get; set; }
        [XmlAttribute(AttributeName = "appId")]
        public string AppId { get; set; }

        [XmlAttribute(AttributeName = "sessionDuration")]
        public string SessionDuration { get; set; }

        [XmlAttribute(AttributeName = "perSession")]
        public string PerSession { get; set; }

        [XmlAttribute(AttributeName = "sessionSpacing")]
        public string SessionSpacing { get; set; }
    }
}
