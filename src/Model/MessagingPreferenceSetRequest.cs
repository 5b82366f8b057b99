/*
 * Request to store choices: an app id plus category ids, each paired with the wanted Preference.
 * PreferencesManager.SetMessagingPreference checks each entry against the configuration and
 * policies and writes the allowed ones to the database.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace Evritra.Vantage.Installer.Model
{
    [XmlRoot(ElementName = "MessagingPreferenceSetRequest")]
    public sealed class MessagingPreferenceSetRequest : Serialization<MessagingPreferenceSetRequest>
    {
        [JsonProperty(PropertyName = "appId")]
        [XmlAttribute(AttributeName = "appId")]
        public string AppId { get; set; }

        [JsonProperty(PropertyName = "categoryList")]
        [XmlArray(ElementName = "CategoryList")]
        [XmlArrayItem(ElementName = "Category")]
        public CategorySetPreference[] CategoryList { get; set; }
    }

    public sealed class CategorySetPreference : Serialization<CategorySetPreference>
    {
        [JsonProperty(PropertyName = "id")]
        [XmlAttribute(AttributeName = "id")]
        public string CategoryId { get; set; }

        /// <summary>
        /// Stored as 1 only when Enabled; NotSet is saved as 0, the same as Disabled.
        /// </summary>
        [JsonProperty(PropertyName = "settingValue")]
        [XmlAttribute(AttributeName = "settingValue")]
        public Preference Value { get; set; }
    }
}
