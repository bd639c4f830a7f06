/*
 * Reads preset settings from a registry key into a SettingsModel by reflection. Each property
 * whose RegistryAttribute has a key and allows reading is looked up by that name and converted
 * according to the property type. Each value found is assigned through SetValue and then passed to
 * DisableSection, which clears the matching static Sections flag unless the attribute opts out.
 * After the loop the protocol, the excluded-relations list and the proxy flag are normalized. The
 * result is cached per instance, so repeated Load calls return the same object.
 */
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.Configuration.Attributes;
using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace DE.Zalritec.Torderel.Configuration
{
    public class RegistryConfiguration
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(RegistryConfiguration));
        private SettingsModel settings;
        private readonly RegistryKey reg;

        /// <summary>
        /// With no key given, HKLM SOFTWARE\Zalritec\FP Sign TORDEREL Connector is opened
        /// read-only. If it does not exist, reg stays null and Load returns an empty SettingsModel.
        /// </summary>
        public RegistryConfiguration(RegistryKey reg = null)
        {
            this.reg = reg;
            if (this.reg == null) { this.reg = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Zalritec\\FP Sign TORDEREL Connector"); }
        }

        public SettingsModel Load()
        {
            // settings is assigned before the loop. After an exception from an unsupported type, a
            // later call therefore returns the partly filled object.
            if (settings != null)
            {
                return settings;
            }

            log.Debug("loading presets from registry (HKLM\\SOFTWARE\\Zalritec\\FP Sign TORDEREL Connector)");
            settings = new SettingsModel();
            if (reg == null)
            {
                log.Debug("Registry Configuration not found");
                return settings;
            }

            var propertiesAndAttributes = AttributeTools.GetPropertiesAndAttributes<SettingsModel>();
            foreach (var propertyAndAttribute in propertiesAndAttributes)
            {
                PropertyInfo prop = propertyAndAttribute.Key;
                var attr = propertyAndAttribute.Value;
                // Properties without a registry key, or with ReadFromRegistry false, keep their
                // SettingsModel defaults.
                if (string.IsNullOrEmpty(attr.RegistryKey) || !attr.ReadFromRegistry)
                {
                    log.Debug("skipping " + prop.Name);
                    continue;
                }

                var configItemType = prop.PropertyType;
                var innerTypeOfNullable = Nullable.GetUnderlyingType(configItemType);

                // A missing or non-string value gives null and leaves the property unchanged; an
                // empty string is still assigned.
                if (configItemType == typeof(string))
                {
                    var val = reg.GetValue(attr.RegistryKey) as string;
                    if (val != null)
                    {
                        SetValue(prop, settings, val);
                        DisableSection(settings, attr);
                    }
                }
                else if (configItemType == typeof(bool) || innerTypeOfNullable == typeof(bool))
                {
                    // Covers both bool and bool?. Tools.ReadBoolFromRegistry converts the raw
                    // value, and a null result means nothing is assigned.
                    bool? val = Tools.ReadBoolFromRegistry(reg, attr.RegistryKey);
                    if (val.HasValue)
                    {
                        SetValue(prop, settings, val);
                        DisableSection(settings, attr);
                    }
                }
                else if (innerTypeOfNullable != null && innerTypeOfNullable.IsEnum)
                {
                    // The enum type is only known at run time, so the generic
                    // Tools.EnumFromRegistry is closed over it by reflection. Only nullable enum
                    // properties reach this branch.
                    var val = typeof(Tools).GetMethod("EnumFromRegistry").MakeGenericMethod(innerTypeOfNullable)
                        .Invoke(this, new object[] { reg, attr.RegistryKey });
                    if (val != null)
                    {
                        SetValue(prop, settings, val);
                        DisableSection(settings, attr);
                    }
                }
                else if (typeof(int) == innerTypeOfNullable)
                {
                    // Only int? properties reach here; for a plain int innerTypeOfNullable is
                    // null, so it falls through to the final throw. A DWORD value comes back as
                    // int. A string value such as "30" is parsed to 30 as a fallback, and
                    // unparsable text leaves the property unchanged.
                    int? val = reg.GetValue(attr.RegistryKey) as int?;
                    if (!val.HasValue && reg.GetValue(attr.RegistryKey) is string strVal && int.TryParse(strVal, out var intVal))
                    {
                        val = intVal;
                    }

                    if (val.HasValue)
                    {
                        SetValue(prop, settings, val.Value);
                        DisableSection(settings, attr);
                    }
                }
                else if (configItemType.IsGenericType && configItemType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    if (configItemType.GetGenericArguments().Single() == typeof(string))
                    {
                        // A separated list is one string value split by Tools.GetListFromString;
                        // an empty string leaves the property unchanged.
                        if (attr.IsSeparatedList)
                        {
                            var val = reg.GetValue(attr.RegistryKey) as string;
                            if (!string.IsNullOrEmpty(val))
                            {
                                var list = Tools.GetListFromString(val);
                                SetValue(prop, settings, list);
                                DisableSection(settings, attr);
                            }
                        }
                        else
                        {
                            // Otherwise a multi-string value is expected; any other value kind
                            // gives null and is ignored.
                            var val = reg.GetValue(attr.RegistryKey) as string[];
                            if (val != null)
                            {
                                var list = val.ToList();
                                SetValue(prop, settings, list);
                                DisableSection(settings, attr);
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Unsupported type: " + configItemType);
                    }
                }
                else if (configItemType.IsGenericType && configItemType.GetGenericTypeDefinition() == typeof(ObservableCollection<>))
                {
                    // Same rules as the List branch, but the result is an
                    // ObservableCollection<string>.
                    if (configItemType.GetGenericArguments().Single() == typeof(string))
                    {
                        if (attr.IsSeparatedList)
                        {
                            var val = reg.GetValue(attr.RegistryKey) as string;
                            if (!string.IsNullOrEmpty(val))
                            {
                                var list = Tools.GetObservableCollectionFromString(val);
                                SetValue(prop, settings, list);
                                DisableSection(settings, attr);
                            }
                        }
                        else
                        {
                            var val = reg.GetValue(attr.RegistryKey) as string[];
                            if (val != null)
                            {
                                var list = new ObservableCollection<string>(val.ToList());
                                SetValue(prop, settings, list);
                                DisableSection(settings, attr);
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Unsupported list type: " + configItemType + " on property " + prop.Name);
                    }
                }

                else
                {
                    // Any other property type aborts Load with an exception, so a new
                    // SettingsModel property with a RegistryAttribute needs a branch here.
                    throw new Exception("Unsupported type: " + configItemType + " on property " + prop.Name);
                }
            }

            // A protocol not in Constants.Protocols is replaced by the first entry, with a
            // warning; a null protocol is left as is.
            if (settings.TorderelConnectProtocol != null && !CommonLib.Settings.Constants.Protocols.Contains(settings.TorderelConnectProtocol))
            {
                log.Warn("Unsupported protocol configured: '" + settings.TorderelConnectProtocol + " using default: " + CommonLib.Settings.Constants.Protocols[0]);
                settings.TorderelConnectProtocol = CommonLib.Settings.Constants.Protocols[0];
            }

            // An empty excluded-relations list is set to null, so later code sees it the same as
            // an unset value.
            if (settings.ExcludedTorderelRelations != null && settings.ExcludedTorderelRelations.Count == 0)
            {
                settings.ExcludedTorderelRelations = null;
            }

            // Disabling the proxy also clears the static ProxySection flag, whatever section the
            // proxy attribute itself names.
            if (settings.ProxyDisabled == true)
            {
                Sections.ProxySection = false;
            }

            return settings;
        }

        /// <summary>
        /// Plain reflection assignment. The value must match the property type, for example a
        /// List&lt;string&gt; for a List&lt;string&gt; property, or PropertyInfo.SetValue throws.
        /// </summary>
        public void SetValue(PropertyInfo prop, SettingsModel target, object value)
        {
            prop.SetValue(target, value);
        }

        /// <summary>
        /// Marks the section of a property whose value came from the registry as disabled. Does
        /// nothing when the attribute is null, names no section, or sets
        /// SectionPropertyDisableIgnore.
        /// </summary>
        public void DisableSection(SettingsModel target, RegistryAttribute attr)
        {
            var sectionPropertyName = attr?.SectionPropertyName;
            var sectionPropertyDisableIgnore = attr?.SectionPropertyDisableIgnore ?? false;
            if (sectionPropertyName == null)
            {
                return;
            }

            if (sectionPropertyDisableIgnore)
            {
                return;
            }

            // Sections properties are static, so reflection ignores the target.Sections instance
            // and the flag is cleared process-wide. A section name that matches no Sections
            // property makes GetProperty return null, and this line then throws.
            typeof(Sections).GetProperty(sectionPropertyName).SetValue(target.Sections, false);
        }
    }
}
