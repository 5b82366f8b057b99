/*
 * Reply shape for a preference query: an AppPreference with the app id and a list of per-category
 * entries. Each entry holds its setting, whether a policy manages it, and display text, mapped to
 * both JSON and XML names. PreferencesManager also uses CategoryGetPreference to carry registry
 * policy results.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace Evritra.Vantage.Installer.Model
{
    [XmlRoot(ElementName = "MessagingPreferenceGetResponse")]
    public sealed class MessagingPreferenceGetResponse : Serialization<MessagingPreferenceGetResponse>
    {
        [JsonProperty(PropertyName = "appPreference")]
        [XmlElement(ElementName = "AppPreference")]
        public ApplicationPreference AppPreference { get; set; }
    }
    [XmlRoot(ElementName = "ApplicationPreference")]
    public sealed class ApplicationPreference : Serialization<ApplicationPreference>
    {
        [JsonProperty(PropertyName = "appId")]
        [XmlAttribute(AttributeName = "appId")]
        public string AppId { get; set; }

        [JsonProperty(PropertyName = "categoryList")]
        [XmlArray(ElementName = "CategoryList")]
        [XmlArrayItem(ElementName = "Category")]
        public CategoryGetPreference[] CategoryList { get; set; }
    }

    public sealed class CategoryGetPreference : Serialization<CategoryGetPreference>
    {
        [JsonProperty(PropertyName = "id")]
        [XmlAttribute(AttributeName = "id")]
        public string CategoryId { get; set; }

        [JsonProperty(PropertyName = "settingValue")]
        [XmlAttribute(AttributeName = "settingValue")]
        public Preference Value { get; set; }

        /// <summary>
        /// PreferencesManager sets this only for per-category policy values, not for DisableAll.
        /// </summary>
        [JsonProperty(PropertyName = "isPolicyManaged")]
        [XmlAttribute(AttributeName = "isPolicyManaged")]
        public bool IsManaged { get; set; }

        [JsonProperty(PropertyName = "displayName")]
        [XmlAttribute(AttributeName = "displayName")]
        public string DisplayName { get; set; }

        [JsonProperty(PropertyName = "displayDescription")]
        [XmlAttribute(AttributeName = "displayDescription")]
        public string DisplayDescription { get; set; }
    }

    /// <summary>
    /// NotSet is the enum's default, so an entry that was never filled in reads as NotSet; when
    /// storing, only Enabled counts as on.
    /// </summary>
    public enum Preference
    {
        NotSet,
        Enabled,
        Disabled
    }
}
