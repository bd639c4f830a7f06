/*
 * Builds the text of a .reg file from a SettingsModel. The file first deletes and then recreates
 * the connector key under HKLM, optionally adds DefaultLogin, and then writes one entry per
 * RegistryAttribute property. Properties are grouped by section, each group headed by a comment
 * with the section name, and sorted by registry key within the group. Values that are null or
 * empty, or of a type not handled here, are written through Tools.GetCommentedOutRegistryEntry
 * instead. Tools overloads chosen by value type format each entry.
 */
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.Configuration.Attributes;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DE.Zalritec.Torderel.Configuration
{
    public class RegistryExport
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(RegistryExport));

        /// <summary>
        /// Returns the .reg text, or null when any step throws. A non-null disableProxy temporarily
        /// replaces settingsModel.ProxyDisabled for the export.
        /// </summary>
        public string GetRegistryExport(SettingsModel settingsModel, string defaultLogin, bool? disableProxy)
        {
            // The original value is kept so it can be put back once the text is built.
            var proxyDisabled = settingsModel.ProxyDisabled;
            settingsModel.ProxyDisabled = disableProxy ?? settingsModel.ProxyDisabled;

            var configText = string.Empty;
            try
            {
                configText = "Windows Registry Editor Version 5.00\r\n\r\n";

                // Remove whole Registry Key
                configText += "[-HKEY_LOCAL_MACHINE\\SOFTWARE\\Zalritec\\FP Sign TORDEREL Connector]\r\n\r\n";

                // Add Registry Key and process reg file
                configText += "[HKEY_LOCAL_MACHINE\\SOFTWARE\\Zalritec\\FP Sign TORDEREL Connector]\r\n\r\n";

                // A null or empty defaultLogin writes no DefaultLogin entry.
                if (!string.IsNullOrEmpty(defaultLogin))
                {
                    configText += Tools.GetRegistryEntry("DefaultLogin", defaultLogin);
                }

                // GroupBy keeps sections in the order they first appear. Properties without a
                // section form a group with a null key and get no heading comment.
                var propertiesAndAttributes = AttributeTools.GetPropertiesAndAttributes<SettingsModel>();
                // Iterate groupwise
                foreach (var config in propertiesAndAttributes.GroupBy(propertyAndAttribute => propertyAndAttribute.Value.SectionPropertyName))
                {
                    configText += "\r\n";
                    if (!string.IsNullOrEmpty(config.Key))
                    {
                        configText += "; " + config.Key + "\r\n";
                    }

                    // Sorting by RegistryKey makes the output within a section independent of
                    // reflection order.
                    foreach (var propertyAndAttribute in config.OrderBy(x => x.Value.RegistryKey))
                    {
                        PropertyInfo prop = propertyAndAttribute.Key;
                        RegistryAttribute attr = propertyAndAttribute.Value;
                        // Only WriteToRegistry is checked here; ReadFromRegistry matters only when
                        // loading.
                        if (!attr.WriteToRegistry)
                        {
                            log.Debug("skipping " + attr.SectionPropertyName);
                            continue;
                        }

                        var configItemType = prop.PropertyType;
                        var innerTypeOfNullable = Nullable.GetUnderlyingType(configItemType);

                        // Null values, such as an unset nullable, become a commented-out entry.
                        // ForceIncludeAsComment is passed on to Tools, which decides how that
                        // entry is written.
                        object valAsObject = prop.GetValue(settingsModel);
                        if (valAsObject == null)
                        {
                            log.Debug("skipping empty value " + attr.SectionPropertyName);
                            configText += Tools.GetCommentedOutRegistryEntry(attr.RegistryKey, attr.ForceIncludeAsComment);
                            continue;
                        }

                        if (valAsObject is string valStr)
                        {
                            if (string.IsNullOrEmpty(valStr))
                            {
                                log.Debug("skipping empty value " + attr.SectionPropertyName);
                                configText += Tools.GetCommentedOutRegistryEntry(attr.RegistryKey, attr.ForceIncludeAsComment);
                                continue;
                            }

                            configText += Tools.GetRegistryEntry(attr.RegistryKey, valStr);
                            continue;
                        }

                        // A bool? with a value boxes as a plain bool, so true in a bool? property
                        // passes both tests and uses the nullable overload.
                        if (innerTypeOfNullable == typeof(bool) && valAsObject is bool)
                        {
                            var val = (bool?)valAsObject;
                            configText += Tools.GetRegistryEntry(attr.RegistryKey, val);
                            continue;
                        }

                        // Nullable enums are formatted by
                        // Tools.GetRegistryEntryFromEnumDescription; a plain enum property falls
                        // through to the final fallback.
                        if (innerTypeOfNullable != null && innerTypeOfNullable.IsEnum)
                        {
                            configText += Tools.GetRegistryEntryFromEnumDescription(attr.RegistryKey, (Enum)valAsObject);
                            continue;
                        }

                        if (typeof(int) == innerTypeOfNullable)
                        {
                            var val = (int?)valAsObject;
                            configText += Tools.GetRegistryEntry(attr.RegistryKey, val);
                            continue;
                        }

                        // Plain bool and int properties land here because innerTypeOfNullable is
                        // null for them. The int is widened to int? to use the same overload as
                        // the nullable case.
                        if (valAsObject is bool boolValue)
                        {
                            configText += Tools.GetRegistryEntry(attr.RegistryKey, boolValue);
                            continue;
                        }

                        if (valAsObject is int intValue)
                        {
                            configText += Tools.GetRegistryEntry(attr.RegistryKey, (int?)intValue);
                            continue;
                        }

                        // Matches any string sequence, List or ObservableCollection alike. A
                        // separated list is written as one string: items a and b become "a;b".
                        // Otherwise Tools writes the sequence itself.
                        if (valAsObject is IEnumerable<string> vals)
                        {
                            if (attr.IsSeparatedList)
                            {
                                var joinedList = Tools.GetJoinedList(vals, ";");
                                configText += Tools.GetRegistryEntry(attr.RegistryKey, joinedList);
                            }
                            else
                            {
                                configText += Tools.GetRegistryEntry(attr.RegistryKey, vals);
                            }
                            continue;
                        }

                        // Values of types not handled above are still listed as a commented-out
                        // entry and logged as an error, rather than aborting the export.
                        configText += Tools.GetCommentedOutRegistryEntry(attr.RegistryKey, attr.ForceIncludeAsComment);
                        log.Error("Unsupported type: " + configItemType);
                    }
                }

                // The restore is inside the try, so after an exception ProxyDisabled keeps the
                // disableProxy value.
                settingsModel.ProxyDisabled = proxyDisabled;
            }
            catch (Exception e)
            {
                log.Error("Error processing GetRegistryExport:" + e.Message, e);
                return null;
            }

            return configText;
        }
    }
}
