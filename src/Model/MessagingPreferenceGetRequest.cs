/*
 * Request naming an app and a language, mapped both to JSON names (appId, Lang) and to attributes
 * of an XML MessagingPreferenceGetRequest root.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace Evritra.Vantage.Installer.Model
{
    [XmlRoot(ElementName = "MessagingPreferenceGetRequest")]
    public sealed class MessagingPreferenceGetRequest : Serialization<MessagingPreferenceGetRequest>
    {
        [JsonProperty(PropertyName = "appId")]
        [XmlAttribute(AttributeName = "appId")]
        public string AppId { get; set; }

        [JsonProperty(PropertyName = "Lang")]
        [XmlAttribute(AttributeName = "Lang")]
        public string Lang { get; set; }
    }
}
