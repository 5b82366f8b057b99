/*
 * Checks how SetMessagingPreference turns a request into MessagePreference rows, given the signed
 * config.xml and the policy values written by TestData. Each test rewrites the config and uses its
 * own app id, so rows that other tests leave in the shared database do not show up in its results.
 * Rows reads each row as PreferenceType|IsEnabled in ID order.
 */
using System.IO;
using Evritra.Modern.Utilities.Services;
using Evritra.Vantage.Installer.Model;
using Evritra.Vantage.Installer.Services;
using Newtonsoft.Json;
using Xunit;

namespace Evritra.Vantage.Installer.Tests
{
    public class PreferencesTests
    {
        /// <summary>
        /// Builds a request from (category, value) pairs; no pairs gives an empty, not null,
        /// CategoryList.
        /// </summary>
        private static MessagingPreferenceSetRequest Request(string appId, params (string Id, Preference Value)[] categories)
        {
            var list = new CategorySetPreference[categories.Length];
            for (var i = 0; i < categories.Length; i++)
            {
                list[i] = new CategorySetPreference { CategoryId = categories[i].Id, Value = categories[i].Value };
            }
            return new MessagingPreferenceSetRequest { AppId = appId, CategoryList = list };
        }

        private static string[] Rows(string appId) =>
            TestData.Query("SELECT PreferenceType, IsEnabled FROM MessagePreference WHERE AppID = @app ORDER BY ID",
                ("@app", appId)).ToArray();

        [Fact]
        public void Set_stores_one_row_per_category_and_updates_it_on_repeat()
        {
            TestData.WriteConfig("store");

            // Enabled stores 1 and Disabled stores 0, one row per category.
            PreferencesManager.SetMessagingPreference(Request("store", ("news", Preference.Enabled), ("offers", Preference.Disabled)));
            Assert.Equal(new[] { "news|1", "offers|0" }, Rows("store"));

            // NotSet on an existing category turns it off without adding a row.
            PreferencesManager.SetMessagingPreference(Request("store", ("news", Preference.NotSet)));
            Assert.Equal(new[] { "news|0", "offers|0" }, Rows("store"));

            // The app id in upper case still updates the rows stored under store.
            PreferencesManager.SetMessagingPreference(Request("STORE", ("offers", Preference.Enabled)));
            Assert.Equal(new[] { "news|0", "offers|1" }, Rows("store"));
        }

        [Fact]
        public void Set_skips_categories_the_config_does_not_list_for_the_app()
        {
            TestData.WriteConfig("skip");

            // tips belongs to another app and unknown to none, so only offers is stored.
            PreferencesManager.SetMessagingPreference(Request("skip", ("tips", Preference.Enabled), ("unknown", Preference.Enabled),
                ("offers", Preference.Enabled)));

            Assert.Equal(new[] { "offers|1" }, Rows("skip"));
        }

        [Fact]
        public void Machine_policies_block_their_categories()
        {
            TestData.WriteConfig("policy");
            // A policy value of 0 named after news keeps news from being stored while offers goes
            // through.
            TestData.SetPolicy("policy", "news", 0);

            PreferencesManager.SetMessagingPreference(Request("policy", ("news", Preference.Enabled), ("offers", Preference.Enabled)));
            Assert.Equal(new[] { "offers|1" }, Rows("policy"));

            // With DisableAll set to 1, offers keeps its stored 1 despite a Disabled request.
            TestData.SetPolicy("policy", "DisableAll", 1);
            PreferencesManager.SetMessagingPreference(Request("policy", ("offers", Preference.Disabled)));
            Assert.Equal(new[] { "offers|1" }, Rows("policy"));
        }

        [Fact]
        public void An_untrusted_or_missing_config_stores_nothing()
        {
            var request = Request("trust", ("news", Preference.Enabled));

            TestData.WriteConfig("trust", sign: false);
            PreferencesManager.SetMessagingPreference(request);
            // The change comes after signing: the id of the last category, tips, becomes extra, so
            // the signature no longer checks.
            TestData.WriteConfig("trust", alter: doc => doc.DocumentElement.FirstChild.LastChild.Attributes["id"].Value = "extra");
            PreferencesManager.SetMessagingPreference(request);
            File.Delete(TestData.Config);
            PreferencesManager.SetMessagingPreference(request);

            Assert.Empty(Rows("trust"));
        }

        [Fact]
        public void An_incomplete_request_stores_nothing()
        {
            // The config lists news for the empty app id, so the empty-id request below fails on
            // the request itself, not on the config.
            TestData.WriteConfig("");

            // A null request, an empty app id, an empty category list and a null one are each
            // turned away.
            PreferencesManager.SetMessagingPreference(null);
            PreferencesManager.SetMessagingPreference(Request("", ("news", Preference.Enabled)));
            PreferencesManager.SetMessagingPreference(Request("incomplete"));
            PreferencesManager.SetMessagingPreference(new MessagingPreferenceSetRequest { AppId = "incomplete" });

            Assert.Empty(Rows(""));
            Assert.Empty(Rows("incomplete"));
        }

        [Fact]
        public void A_set_request_reads_from_xml_and_json_under_its_attribute_names()
        {
            var fromXml = Serializer.Deserialize<MessagingPreferenceSetRequest>(
                "<MessagingPreferenceSetRequest appId=\"app\"><CategoryList>" +
                "<Category id=\"news\" settingValue=\"Enabled\" /><Category id=\"offers\" settingValue=\"Disabled\" />" +
                "</CategoryList></MessagingPreferenceSetRequest>");
            // JSON uses camel-case names and the enum's numbers, 1 and 2, which must read as
            // Enabled and Disabled, like the names in the XML.
            var fromJson = JsonConvert.DeserializeObject<MessagingPreferenceSetRequest>(
                "{\"appId\":\"app\",\"categoryList\":[{\"id\":\"news\",\"settingValue\":1},{\"id\":\"offers\",\"settingValue\":2}]}");

            foreach (var request in new[] { fromXml, fromJson })
            {
                Assert.Equal("app", request.AppId);
                Assert.Equal(new[] { ("news", Preference.Enabled), ("offers", Preference.Disabled) },
                    System.Array.ConvertAll(request.CategoryList, c => (c.CategoryId, c.Value)));
            }
        }
    }
}
