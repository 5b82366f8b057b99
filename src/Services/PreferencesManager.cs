/*
 * Applies a user's requested category choices for one app. The configuration is loaded from
 * config.xml only if its signature check passes, and the categories for this app are kept. The
 * app's machine policy key is then read from the registry. Each requested category is written to
 * the database only if it exists in the configuration and has no policy value other than NotSet.
 * Failures are logged and end the call instead of being thrown.
 */
using Evritra.Modern.Utilities.Services;
using Evritra.Modern.Utilities.Services.Wrappers.Settings;
using Evritra.Vantage.Installer.Model;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Evritra.CertificateValidation;
using System.IO;

namespace Evritra.Vantage.Installer.Services
{
    public class PreferencesManager
    {
        public static void SetMessagingPreference(MessagingPreferenceSetRequest request)
        {
            // Rejects a null request, an empty AppId or a missing or empty category list before any
            // file or registry access.
            if (request == null || string.IsNullOrEmpty(request.AppId) || request.CategoryList == null || !request.CategoryList.Any())
            {
                Logger.Info("SetMessagingPreference Invalid request");
                return;
            }

            try
            {
                var appId = request.AppId;
                var categoryPreferences = request.CategoryList;

                // An empty result, including a missing or unvalidated config file, stops the whole
                // request, so nothing is saved.
                var categoriesConfig = GetCategoryByAppFromConfig(appId);
                if (categoriesConfig == null || !categoriesConfig.Any())
                {
                    Logger.Info($"PreferencesManager: No categories found for {appId} in config!");
                    return;
                }
                var policyCategories = GetAppCategoryPolicies(appId);

                foreach (var categoryPref in categoryPreferences)
                {
                    // Category ids are compared exactly, with case, unlike the AppId filter in
                    // GetCategoryByAppFromConfig.
                    var category = categoriesConfig.FirstOrDefault(x => x.CategoryId == categoryPref.CategoryId);
                    if (category == null)
                    {
                        Logger.Info($"PreferencesManager: Unsuccessful : category not found in config file: " +
                            $"{categoryPref.CategoryId}!");
                        continue;
                    }
                    // A policy entry blocks the change only when its value is Enabled or Disabled;
                    // for example, a registry value of 0 for a category reads as Enabled, and the
                    // user's choice for that category is skipped.
                    var policyCategory = policyCategories?.FirstOrDefault(
                        x => x.CategoryId == category.CategoryId && x.Value != Preference.NotSet);
                    if (policyCategory != null)
                    {
                        Logger.Info($"PreferencesManager: Unsuccessful : AD policy set for preference: " +
                            $"{categoryPref.CategoryId}!");
                        continue;
                    }
                    // A failed write skips only this category, and the rest of the list is still
                    // processed.
                    if (!UpdateUserPreference(appId, categoryPref))
                    {
                        Logger.Info($"PreferencesManager: Not able to update preference: {categoryPref.CategoryId}!");
                        continue;
                    }
                    Logger.Info($"PreferencesManager: Successfully updated preference: {categoryPref.CategoryId}!");
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occured while trying to set user preferences for application " +
                    $"{request.AppId}. ErrMsg: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns the categories whose AppId equals appId, ignoring case; every failure path,
        /// exceptions included, returns an empty list instead of null.
        /// </summary>
        private static IEnumerable<Category> GetCategoryByAppFromConfig(string appId)
        {
            List<Category> categories = new List<Category>();
            try
            {
                var config = GetConfiguration();
                if(config == null)
                {
                    Logger.Error("PreferencesManager: Config file not exists!");
                    return categories;
                }

                if (config.CategoryList == null || !config.CategoryList.Any())
                {
                    Logger.Info("PreferencesManager: No categories found in request!");
                    return categories;
                }
                categories = config.CategoryList.Where(
                x => !string.IsNullOrEmpty(x.AppId) && x.AppId.Equals(appId, StringComparison.InvariantCultureIgnoreCase)).ToList();
            }
            catch (Exception ex)
            {
                Logger.Warn($"Exception while GetCategoryByAppFromConfigAsync. ErrMsg: {ex.Message}");
            }

            return categories;
        }

        /// <summary>
        /// Produces one entry for every category in the configuration, whatever its AppId.
        /// </summary>
        private static List<CategoryGetPreference> GetAppCategoryPolicies(string appId)
        {
            List<CategoryGetPreference> policyCategories = new List<CategoryGetPreference>();
            if (string.IsNullOrWhiteSpace(appId))
            {
                return policyCategories;
            }
            // A null container gives an empty list, so no category is blocked by policy.
            IContainer settingGroup = new RegistrySystem().LoadContainer($@"HKEY_LOCAL_MACHINE\Software\Policies\Evritra\{appId}\Messaging");
            if (settingGroup == null)
            {
                return policyCategories;
            }

            var config = GetConfiguration();
            if (config == null || config.CategoryList == null || !config.CategoryList.Any())
            {
                return policyCategories;
            }
            List<Category> configCategories = config.CategoryList.ToList();

            // DisableAll equal to 1 marks every configured category Disabled, which blocks all
            // user changes; any other value, or none, falls through to the per-category values.
            if (settingGroup.GetValue("DisableAll")?.GetValueAsInt() == 1)
            {
                foreach (var category in configCategories)
                {
                    var categoryPolicy = new CategoryGetPreference
                    {
                        CategoryId = category.CategoryId,
                        Value = Preference.Disabled
                    };
                    policyCategories.Add(categoryPolicy);
                }
            }
            else
            {
                foreach (var category in configCategories)
                {
                    var categoryPolicy = new CategoryGetPreference
                    {
                        CategoryId = category.CategoryId,
                        Value = Preference.NotSet
                    };
                    var groupValue = settingGroup.GetValue(category.CategoryId);
                    if (groupValue != null)
                    {
                        // A value of 1 means Disabled and any other number means Enabled, so 2
                        // reads as Enabled; categories without a value stay NotSet and remain
                        // user-editable.
                        categoryPolicy.Value = groupValue.GetValueAsInt() == 1 ? Preference.Disabled : Preference.Enabled;
                        categoryPolicy.IsManaged = true;
                    }
                    policyCategories.Add(categoryPolicy);
                }
            }
            return policyCategories;
        }
        
        private static bool UpdateUserPreference(string appId, CategorySetPreference category)
        {
            if(category == null)
            {
                return false;
            }
            // Maps the enum to the table's INT column, so a NotSet request is saved as disabled.
            var updateItem = new MessagePreferenceTable.PreferenceItem
            {
                AppId = appId,
                Type = category.CategoryId,
                IsEnabled = category.Value == Preference.Enabled ? 1 : 0
            };
            return MessagePreferenceTable.GetInstance().AddToPreference(updateItem);
        }

        /// <summary>
        /// Returns null when config.xml is missing or fails validation, and callers treat null as
        /// having no categories.
        /// </summary>
        private static AddinConfiguration GetConfiguration()
        {
            var filePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Evritra", "Vantage", "AddinData", "GenericMessagingAddin", "Msgs", "Digest", "config.xml");

            if (!File.Exists(filePath))
            {
                Logger.Error($"Config.xml not exist.");
                return null;
            }
            // PreserveWhitespace keeps the loaded XML exactly as it is in the file, which the
            // signature check depends on.
            var doc = new XmlDocument() { PreserveWhitespace = true};
            doc.Load(filePath);

            var verifySignature = new XMLFileValidator();
            if (verifySignature.GetTrustStatus(doc) != TrustStatus.Ok)
            {
                Logger.Error($"Config.xml is not trusted.");
                return null;
            }

            // Deserializes from the validated document's OuterXml instead of rereading the file,
            // so the content that was checked is the content used.
            return Serializer.Deserialize<AddinConfiguration>(doc.OuterXml);
        }
    }
}
