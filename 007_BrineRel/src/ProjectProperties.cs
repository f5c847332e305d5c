/*
 * Reads C++ project configuration properties through named rule property stores. Each overload
 * taking an EnvDTE.Configuration converts it to a VCConfiguration with DTEHelper and forwards to
 * the VCConfiguration overload. That overload looks the rule up by name through GetPropertyRule.
 * ConfigurationToolset and ConfigurationType then read one evaluated value from the
 * ConfigurationGeneral rule.
 */
using System;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.VCProjectEngine;
using System.Windows.Forms;
using Extensibility;

namespace BrineRel
{
    /// <summary>
    /// Accesses project properties
    /// </summary>
    class ProjectProperties
    {
        public static string ConfigurationToolset(EnvDTE.Configuration config)
        {
            try
            {
                return ConfigurationToolset(DTEHelper.GetVCConfigurationForProject(config));
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string ConfigurationToolset(VCConfiguration vcconf)
        {
            try
            {
                // If the rule is missing, GetGeneralRule returns null and this call throws. A
                // missing rule, like any other failure, therefore yields an empty string rather
                // than null.
                return GetGeneralRule(vcconf).GetEvaluatedPropertyValue("PlatformToolset");
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string ConfigurationToolset(VCFileConfiguration vcfileconf)
        {
            try
            {
                // A file configuration is resolved to the project configuration it belongs to, so
                // the result is the project's toolset, not a per-file one.
                return ConfigurationToolset(vcfileconf.ProjectConfiguration);
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string ConfigurationType(EnvDTE.Configuration config)
        {
            try
            {
                return ConfigurationType(DTEHelper.GetVCConfigurationForProject(config));
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string ConfigurationType(VCConfiguration vcconf)
        {
            try
            {
                return GetGeneralRule(vcconf).GetEvaluatedPropertyValue("ConfigurationType");
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// These EnvDTE.Configuration overloads catch nothing themselves, so an exception from the
        /// conversion reaches the caller, while a failed rule lookup gives null.
        /// </summary>
        public static IVCRulePropertyStorage GetGeneralRule(EnvDTE.Configuration Config)
        {
            return GetGeneralRule(DTEHelper.GetVCConfigurationForProject(Config));
        }

        public static IVCRulePropertyStorage GetGeneralRule(VCConfiguration VcConf)
        {
            return GetPropertyRule(VcConf, "ConfigurationGeneral");
        }

        public static IVCRulePropertyStorage GetClRule(EnvDTE.Configuration Config)
        {
            return GetClRule(DTEHelper.GetVCConfigurationForProject(Config));
        }

        public static IVCRulePropertyStorage GetClRule(VCConfiguration VcConf)
        {
            return GetPropertyRule(VcConf, "CL");
        }

        public static IVCRulePropertyStorage GetLinkRule(EnvDTE.Configuration Config)
        {
            return GetLinkRule(DTEHelper.GetVCConfigurationForProject(Config));
        }

        public static IVCRulePropertyStorage GetLinkRule(VCConfiguration VcConf)
        {
            return GetPropertyRule(VcConf, "Link");
        }

        public static IVCRulePropertyStorage GetLibRule(EnvDTE.Configuration Config)
        {
            return GetLibRule(DTEHelper.GetVCConfigurationForProject(Config));
        }

        public static IVCRulePropertyStorage GetLibRule(VCConfiguration VcConf)
        {
            return GetPropertyRule(VcConf, "LIB");
        }

        /// <summary>
        /// The wrappers above pass the rule names ConfigurationGeneral, CL, Link and LIB. Any
        /// exception from the lookup is swallowed and null is returned, so callers must check for
        /// null.
        /// </summary>
        public static IVCRulePropertyStorage GetPropertyRule(VCConfiguration VcConf, string RuleName)
        {
            try
            {
                var PropOb = VcConf.Rules.Item(RuleName);
                return PropOb;
            }
            catch (Exception)
            {}
            return null;
        }
    }
}
