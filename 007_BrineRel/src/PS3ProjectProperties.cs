/*
 * Classifies a project configuration or per-file configuration by the toolset string that the
 * inherited ConfigurationToolset returns, with one set of checks for each configuration type.
 */
using EnvDTE;
using System.Windows.Forms;
using Microsoft.VisualStudio.VCProjectEngine;

namespace BrineRel
{
    /// <summary>
    ///     This class extends the generic project properties utilities for the PS3 platform to understand compiler toolsets in
    ///     project configurations.
    /// </summary>
    class PS3ProjectProperties : ProjectProperties
  {
    /// <summary>
    /// PPU covers both the SNC and GCC toolsets, so anything else, including SPU or an unrecognized
    /// toolset, gives false.
    /// </summary>
    public static bool IsPpuConfiguration(Configuration config) 
    { 
      string toolchain = ConfigurationToolset(config); 
      return toolchain == SNC_TC || toolchain == GCC_TC; 
    }
    public static bool IsSncConfiguration(Configuration config)  { return ConfigurationToolset(config) == SNC_TC; }
    public static bool IsGccConfiguration(Configuration config)  { return ConfigurationToolset(config) == GCC_TC; }
    public static bool IsSpuConfiguration(Configuration config)  { return ConfigurationToolset(config) == SPU_TC; }

    /// <summary>
    /// The same tests as the EnvDTE overloads, applied to VCProjectEngine configuration objects.
    /// </summary>
    public static bool IsPpuConfiguration(VCConfiguration config)
    {
      string toolchain = ConfigurationToolset(config);
      return toolchain == SNC_TC || toolchain == GCC_TC;
    }
    public static bool IsSncConfiguration(VCConfiguration vcconf)  { return ConfigurationToolset(vcconf) == SNC_TC; }
    public static bool IsGccConfiguration(VCConfiguration vcconf)  { return ConfigurationToolset(vcconf) == GCC_TC; }
    public static bool IsSpuConfiguration(VCConfiguration vcconf)  { return ConfigurationToolset(vcconf) == SPU_TC; }

    public static bool IsPpuConfiguration(VCFileConfiguration config)
    {
      string toolchain = ConfigurationToolset(config);
      return toolchain == SNC_TC || toolchain == GCC_TC;
    }
    public static bool IsSncConfiguration(VCFileConfiguration vcfileconf) { return ConfigurationToolset(vcfileconf) == SNC_TC; }
    public static bool IsGccConfiguration(VCFileConfiguration vcfileconf) { return ConfigurationToolset(vcfileconf) == GCC_TC; }
    public static bool IsSpuConfiguration(VCFileConfiguration vcfileconf) { return ConfigurationToolset(vcfileconf) == SPU_TC; }

    /// <summary>
    /// Compared with ordinal, case-sensitive string equality, so "snc" would not count as SNC.
    /// </summary>
    private const string SNC_TC = "SNC";
    private const string GCC_TC = "GCC";
    private const string SPU_TC = "SPU";
  }
}
