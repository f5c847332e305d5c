/*
 * Converts one PS3 build configuration of an MSBuild project file in place. It detects the
 * toolchain (SNC, GCC or SPU) from the compiler's preprocessor defines, renames the configuration
 * to the PS3 platform, and turns compiler, linker and post-build switches into named properties.
 * FixupConfiguration runs the work as a fixed sequence of steps over XML nodes shared with the
 * base class (_clCompile, _link, _postbuild, _condProps). Exception and RTTI switches seen while
 * rewriting compiler options are kept in two tristate fields, then mapped to one ExceptionsAndRtti
 * property and used when cleaning linker options. Debugger settings encoded in ForcedUsingFiles
 * are decoded into a per-configuration .user file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace VS10Convert
{
  /// <summary>
  /// Each instance handles one configuration name such as "Debug|Win32", and the toolchain chosen
  /// in the constructor steers every later step.
  /// </summary>
  public class VSConfig_PS3 : VSConfig
  {
    /// <summary>
    /// Set once in the constructor from the preprocessor defines. Other makes TransformName return
    /// the name unchanged and skips the platform checks.
    /// </summary>
    protected ToolchainType Toolchain { get; set; }
    /// <summary>
    /// Set only by an unconditional FixupCompilerAddOpts call that found a --use_pch switch. Later
    /// conditional calls read it to mark themselves NotUsing.
    /// </summary>
    protected bool _projConfUsingPch = false;
    /// <summary>
    /// True only for SPU configurations whose defines contain __MULTI_SPURS__ and that have both
    /// compile and link sections. It gates FixupMultiSpurs.
    /// </summary>
    protected bool _multispurs = false;
    /// <summary>
    /// Stays none unless FixupCompilerAddOpts sees an exceptions switch, and it is never reset
    /// between calls. FixupExceptsAndRtti and FixupLinkerAddOpts read it, so compiler options must
    /// be converted before they run.
    /// </summary>
    protected tristate _cppexcepts = tristate.none;
    /// <summary>
    /// Follows the same rules as _cppexcepts, but for the RTTI switches.
    /// </summary>
    protected tristate _cpprtti = tristate.none;
    /// <summary>
    /// none means the switch was absent. The GCC and SNC mappings in FixupExceptsAndRtti treat this
    /// case differently.
    /// </summary>
    protected enum tristate
    {
      off,
      on,
      none,
    }
    protected enum ToolchainType
    {
      Other,
      PS3_SNC,
      PS3_GCC,
      PS3_SPU
    }

    /// <summary>
    /// The base constructor runs first, so _clCompile is available to GetToolchainType. Example:
    /// "Debug PS3|Win32" with SNC defines splits into two parts, and because "Win32" differs from
    /// "PS3", NeedsFixingup becomes true. A name with no '|' or with more than one leaves
    /// NeedsFixingup untouched.
    /// </summary>
    public VSConfig_PS3(string Name, XmlFile ProjFile) : base(Name, ProjFile)
    {
      Toolchain = GetToolchainType();

      if (Toolchain != ToolchainType.Other)
      {
        string[] openBits = Name.Split(new char[] { '|' });
        if (openBits.GetLength(0) == 2)
        {
          switch (Toolchain)
          {
            case ToolchainType.PS3_SNC:
            case ToolchainType.PS3_GCC:
            case ToolchainType.PS3_SPU:
              NeedsFixingup = (openBits[1] != PlatformName);
              break;
          }
        }
        if (Toolchain == ToolchainType.PS3_SPU)
        {
          // Only SPU projects can be multi-SPURS; every other toolchain keeps the default false.
          _multispurs = GetIsMultiSpurs();
        }
      }
    }

    /// <summary>
    /// Keeps the part before '|' (the whole name if there is none), strips PS3 tags and appends the
    /// PS3 platform. Example: "PS3_Release|Win32" becomes "Release" and then "Release|PS3"; "Debug
    /// PS3|Win32" becomes "Debug|PS3".
    /// </summary>
    public override string TransformName(string OldName)
    {
      switch (Toolchain)
      {
        case ToolchainType.PS3_SNC:
        case ToolchainType.PS3_GCC:
        case ToolchainType.PS3_SPU:
          string[] splits = OldName.Split(new char[] { '|' });
          string rawpart = splits[0];

          // Remove all PS3 tags
          rawpart = rawpart.Replace("PS3 ", "");
          rawpart = rawpart.Replace(" PS3", "");
          rawpart = rawpart.Replace("PS3_", "");
          rawpart = rawpart.Replace("_PS3", "");

          return rawpart + "|" + PlatformName;

        default:
          return OldName;
      }
    }

    /// <summary>
    /// SPU is tested first because its define contains SN_TARGET_PS3 as a substring; otherwise SPU
    /// projects would be taken as PPU. Among PPU projects, __SNC__ selects SNC and anything else
    /// selects GCC. For example, "SN_TARGET_PS3;NDEBUG" gives PS3_GCC.
    /// </summary>
    protected ToolchainType GetToolchainType()
    {
      if (_clCompile == null)
      {
        return ToolchainType.Other;     // no preprocessor defines
      }
      XmlNode predefinitions = _xmlFile.GetNamedChild(_clCompile, "PreprocessorDefinitions");
      if (predefinitions == null)
      {
        return ToolchainType.Other;
      }
      String predefText = predefinitions.InnerText;
      if (predefText.Contains("SN_TARGET_PS3_SPU"))
      {
        return ToolchainType.PS3_SPU;
      }
      else if (predefText.Contains("SN_TARGET_PS3"))
      {
        if (predefText.Contains("__SNC__"))
        {
          return ToolchainType.PS3_SNC;
        }
        else
        {
          return ToolchainType.PS3_GCC;
        }
      }

      return ToolchainType.Other;
    }

    /// <summary>
    /// Returns false when either the compile or the link section is missing, even if the define is
    /// present. The match is a plain substring test on the defines text.
    /// </summary>
    protected bool GetIsMultiSpurs()
    {
      if (_clCompile == null || _link == null)
      {
        return false;     // no preprocessor defines, no linker switches
      }
      XmlNode predefinitions = _xmlFile.GetNamedChild(_clCompile, "PreprocessorDefinitions");
      if (predefinitions == null)
      {
        return false;
      }
      String predefText = predefinitions.InnerText;
      return predefText.Contains("__MULTI_SPURS__");
    }

    /// <summary>
    /// The order matters. FixedupName is set first because ProcessGenProjProperyString builds its
    /// condition from it. Compiler options are converted before FixupExceptsAndRtti and the linker
    /// step, which read the tristate fields. FixupMultiSpurs may remove the link section and null
    /// _link for the steps after it. WasFixedup is set only after every step returns.
    /// </summary>
    public override void FixupConfiguration()
    {
      base.FixedupName = TransformName(Name);

      FixupGeneralProperties();

      FixupCompilerProperties();

      FixupExceptsAndRtti();

      FixupItems();

      FixupLinkerProperties();

      FixupLibProperties();

      FixupProjectOutput();

      FixupPostBuild();

      DecodeGeneralProjectProperties();

      FixupMultiSpurs();

      RemoveUnusedCompilerProperties();

      RemoveUnusedLinkerProperties();

      RemoveUnusedLibrarianProperties();

      FixupPlatform();

      FixupAllConditionalNodes();

      WasFixedup = true;
    }

    /// <summary>
    /// Toolchain Other keeps the "SNC" default. PlatformToolset is added before the base recovery,
    /// and the SPURS and PRX recovery steps run after it.
    /// </summary>
    protected override void FixupGeneralProperties()
    {
      // Create a new toolset node
      String toolset = "SNC";
      switch (Toolchain)
      {
        case ToolchainType.PS3_GCC:
          toolset = "GCC";
          break;

        case ToolchainType.PS3_SNC:
          toolset = "SNC";
          break;

        case ToolchainType.PS3_SPU:
          toolset = "SPU";
          break;
      }

      // Save the new node information
      XmlNode topPropGroup = GetTopPropertyGroupForConfig();
      CreateAndAddNewElement(topPropGroup, "PlatformToolset", toolset, false);

      // Base recovery
      base.FixupGeneralProperties();

      // Recover SPURS information
      FixupGeneralPropsForSpurs();

      // Recover PRX information
      FixupGeneralPropsForPrx();
    }

    /// <summary>
    /// Classifies an SPU module from its linker switches, records the kind as SpursUsage, and
    /// strips the matching switches from both option strings. It needs a compile AdditionalOptions
    /// node and at least one conditional property group; a missing link options node is treated as
    /// empty text.
    /// </summary>
    protected void FixupGeneralPropsForSpurs()
    {
      if (Toolchain != ToolchainType.PS3_SPU)
      {
        return;
      }
      if (_condProps == null || _condProps.Count == 0)
      {
        return;
      }
      // Check to see if this is a SPURS module and recover this information if present
      XmlNode clAddOpts = GetClAdditionalOptions();
      if (clAddOpts == null)
      {
        return;
      }
      XmlNode anyGroup = (XmlNode)_condProps[0];
      if (anyGroup == null)
      {
        return;
      }
      XmlNode linkAddOpts = GetLinkAdditionalOptions();
      string clText = clAddOpts.InnerText.Trim();
      string linkText = (linkAddOpts == null) ? "" : linkAddOpts.InnerText.Trim();

      // Determine job switch type
      SpursType spType = SpursType.NoSpurs;
      // The initialize switch is tested before the plain job switch, so a module carrying it is
      // classed as SpursInit. A PM module needs all three of -nostartfiles, -Ttext=0xa00 and -e.
      if (TextContainSwitch(linkText, "-mspurs-job-initialize"))
      {
        spType = SpursType.SpursInit;
      }
      else if (TextContainSwitch(linkText, "-mspurs-job"))
      {
        spType = SpursType.SpursJob;
      }
      else if (TextContainSwitch(linkText, "-mspurs-task"))
      {
        spType = SpursType.SpursTask;
      }
      else if (TextContainSwitch(linkText, "-nostartfiles") &&
          TextContainSwitch(linkText, "-Ttext=0xa00") &&
          TextContainSwitch(linkText, "-e"))
      {
        spType = SpursType.SpursPM;
      }
      if (spType == SpursType.NoSpurs)
      {
        return;
      }

      // Create this option in GCC config section
      CreateAndAddNewElement(anyGroup.ParentNode, "SpursUsage", spType.ToString(), false);

      // Remove options from compile and link
      switch (spType)
      {
        case SpursType.SpursInit:
          Console.WriteLine("SPURS Job Initialize");
          clText = RemoveSwitchFromText(clText, "-mspurs-job-initialize");
          clText = RemoveSwitchFromText(clText, "-fpic");
          clText = RemoveSwitchFromText(clText, "-fPIC");
          linkText = RemoveSwitchFromText(linkText, "-mspurs-job-initialize");
          linkText = RemoveSwitchFromText(linkText, "-fpic");
          linkText = RemoveSwitchFromText(linkText, "-fPIC");
          linkText = RemoveSwitchFromText(linkText, "-Wl,-q");
          break;

        case SpursType.SpursJob:
          Console.WriteLine("SPURS Job");
          clText = RemoveSwitchFromText(clText, "-mspurs-job");
          clText = RemoveSwitchFromText(clText, "-fpic");
          clText = RemoveSwitchFromText(clText, "-fPIC");
          linkText = RemoveSwitchFromText(linkText, "-mspurs-job");
          linkText = RemoveSwitchFromText(linkText, "-fpic");
          linkText = RemoveSwitchFromText(linkText, "-fPIC");
          linkText = RemoveSwitchFromText(linkText, "-Wl,-q");
          break;

        case SpursType.SpursTask:
          Console.WriteLine("SPURS Task");
          clText = RemoveSwitchFromText(clText, "-mspurs-task");
          linkText = RemoveSwitchFromText(linkText, "-mspurs-task");
          break;

        case SpursType.SpursPM:
          Console.WriteLine("SPURS PM");
          linkText = RemoveSwitchFromText(linkText, "-nostartfiles");
          linkText = RemoveSwitchFromText(linkText, "-Ttext=0xa00");
          // Worked example: for "-e entry_fn -lfoo", iStart is 0 and iEnd advances from 3 to 11,
          // the next space. The entry is Substring(3, 8), which is "entry_fn", and Remove(0, 11)
          // leaves " -lfoo".
          int iStart = linkText.IndexOf("-e ");
          if (iStart != -1)
          {
            int iEnd = iStart + 3;
            while (iEnd < linkText.Length && linkText[iEnd] != ' ' && linkText[iEnd] != '\0')
            {
              iEnd++;
            }
            string entry = linkText.Substring(iStart + 3, iEnd - iStart - 3);
            linkText = linkText.Remove(iStart, iEnd - iStart);
            // The extracted symbol becomes the linker's EntrySymbol. If the text has no "-e "
            // followed by a space (for example "-e" at the very end), nothing is extracted.
            CreateAndAddNewElement(_link, "EntrySymbol", entry, false);
          }
          break;
      }

      // Save cleaned up addtional options
      clAddOpts.InnerText = clText;
      if (linkAddOpts != null)
      {
        linkAddOpts.InnerText = linkText;
      }
    }

    /// <summary>
    /// Detects a PRX build from linker switches, removes those switches and turns the configuration
    /// into a DynamicLibrary. Only the SNC prx form also sets OutputFormat to PRXFile; the fsprx
    /// form changes only the configuration type. Any toolchain other than SNC and SPU uses the GCC
    /// switch test.
    /// </summary>
    protected void FixupGeneralPropsForPrx()
    {
      if (Toolchain == ToolchainType.PS3_SPU)
      {
        return;
      }
      if (_link == null)
      {
        return;
      }

      // Check to see if PRX options are present
      bool convToDLL = false;
      XmlNode linkAddOpts = GetLinkAdditionalOptions();
      string linkText = (linkAddOpts == null) ? "" : linkAddOpts.InnerText.Trim();
      if (Toolchain == ToolchainType.PS3_SNC)
      {
        if (TextContainSwitch(linkText, "--oformat=prx") || TextContainSwitch(linkText, "-oformat=prx"))
        {
          linkText = RemoveSwitchFromText(linkText, "--oformat=prx");
          linkText = RemoveSwitchFromText(linkText, "-oformat=prx");
          CreateAndAddNewElement(_link, "OutputFormat", "PRXFile", false);
          convToDLL = true;
        }
        else if (TextContainSwitch(linkText, "--oformat=fsprx") || TextContainSwitch(linkText, "-oformat=fsprx"))
        {
          linkText = RemoveSwitchFromText(linkText, "--oformat=fsprx");
          linkText = RemoveSwitchFromText(linkText, "-oformat=fsprx");
          convToDLL = true;
        }
      }
      else
      {
        // Detection needs both -mprx and -zgenprx. -zgenstub is removed as well but is not
        // required for detection.
        if (TextContainSwitch(linkText, "-mprx") && TextContainSwitch(linkText, "-zgenprx"))
        {
          linkText = RemoveSwitchFromText(linkText, "-mprx");
          linkText = RemoveSwitchFromText(linkText, "-zgenprx");
          linkText = RemoveSwitchFromText(linkText, "-zgenstub");
          convToDLL = true;
        }
      }
      // The link text is written back only on conversion, so a non-PRX project keeps its original,
      // untrimmed text.
      if (convToDLL)
      {
        XmlNode confTypeNode = GetNodeForProperty("ConfigurationType");
        if (confTypeNode != null)
        {
          confTypeNode.InnerText = "DynamicLibrary";
        }
        if (linkAddOpts != null)
        {
          linkAddOpts.InnerText = linkText;
        }
      }
    }

    /// <summary>
    /// Maps the two tristate fields to one ExceptionsAndRtti value; SPU gets none. GCC treats an
    /// unseen exceptions switch as on, while SNC treats it as off. So with neither switch seen
    /// (none, none), GCC gives "WithExceptsWithRtti" and SNC gives "NoExceptsWithRtti".
    /// </summary>
    protected void FixupExceptsAndRtti()
    {
      if (Toolchain == ToolchainType.PS3_SPU)
      {
        return;
      }

      XmlNode topPropGroup = GetTopPropertyGroupForConfig();
      string exceptsAndRtti = "";
      if (Toolchain == ToolchainType.PS3_GCC)
      {
        if (_cppexcepts == tristate.off)
        {
          if (_cpprtti == tristate.off)
          {
            exceptsAndRtti = "NoExceptsNoRtti";
          }
          else
          {
            exceptsAndRtti = "NoExceptsWithRtti";
          }
        }
        else
        {
          if (_cpprtti != tristate.off)
          {
            exceptsAndRtti = "WithExceptsWithRtti";
          }
        }
      }
      else if (Toolchain == ToolchainType.PS3_SNC)
      {
        if (_cppexcepts == tristate.on)
        {
          if (_cpprtti != tristate.off)
          {
            exceptsAndRtti = "WithExceptsWithRtti";
          }
        }
        else
        {
          if (_cpprtti == tristate.off)
          {
            exceptsAndRtti = "NoExceptsNoRtti";
          }
          else
          {
            exceptsAndRtti = "NoExceptsWithRtti";
          }
        }
      }
      // The element is added even when no combination matched; its value is then empty.
      CreateAndAddNewElement(topPropGroup, "ExceptionsAndRtti", exceptsAndRtti, false);
    }

    /// <summary>
    /// Rewrites one compiler AdditionalOptions node. Each recognised switch becomes a property on
    /// the node's owner (conditional when makeConditional is set) and is removed from the text.
    /// Leftover PC switches are then stripped, and the node is deleted if only the inherit marker
    /// remains. The method also records exception, RTTI and PCH state in fields for later steps.
    /// </summary>
    protected override void FixupCompilerAddOpts(XmlNode addopts, bool makeConditional)
    {
      bool fixupHasConditions = makeConditional;
      string fixedText = FormatAddOpts(addopts.InnerText);

      // Create new properties in element from additional options by extracting switches, also removes from list
      fixedText = ConvertSwitchToProperty(fixedText, "-g", "GenerateDebugInformation", "true", makeConditional, addopts);
      fixedText = ConvertSwitchToProperty(fixedText, "-g0", "GenerateDebugInformation", "false", makeConditional, addopts);
      fixedText = ConvertSwitchToProperty(fixedText, "-O0", "OptimizationLevel", "Level0", makeConditional, addopts);
      fixedText = ConvertSwitchToProperty(fixedText, "-O1", "OptimizationLevel", "Level1", makeConditional, addopts);
      fixedText = ConvertSwitchToProperty(fixedText, "-O2", "OptimizationLevel", "Level2", makeConditional, addopts);
      fixedText = ConvertSwitchToProperty(fixedText, "-Os", "OptimizationLevel", "Levels", makeConditional, addopts);

      // SPU shares the GCC-style switches; SNC has its own set in the branch below.
      if (Toolchain == ToolchainType.PS3_GCC || Toolchain == ToolchainType.PS3_SPU)
      {
        // Warnings
        if (TextContainSwitch(fixedText, "-Wall"))
        {
          fixedText = RemoveSwitchFromText(fixedText, "-Wall");
        }
        else
        {
          // -Wall is simply dropped, so its absence is the case that gets an explicit
          // NormalWarnings property.
          CreateNewProperty("Warnings", "NormalWarnings", makeConditional, addopts);
        }
        fixedText = ConvertSwitchToProperty(fixedText, "-Werror", "WarningsAsErrors", "true", makeConditional, addopts);

        // Optimizations
        fixedText = ConvertSwitchToProperty(fixedText, "-O3", "OptimizationLevel", "Level3", makeConditional, addopts);
        fixedText = ConvertSwitchToProperty(fixedText, "-ffast-math", "FastMath", "true", makeConditional, addopts);

        // Need to gather cppexcepts & cpprtti for later mapping to ExceptionsAndRtti
        if (TextContainSwitch(fixedText, "-fno-exceptions"))
        {
          // For exceptions the off switch wins if both are present; for RTTI the on switch wins.
          // When neither appears, the value from an earlier call is kept.
          _cppexcepts = tristate.off;
        }
        else if (TextContainSwitch(fixedText, "-fexceptions"))
        {
          _cppexcepts = tristate.on;
        }
        if (TextContainSwitch(fixedText, "-frtti"))
        {
          _cpprtti = tristate.on;
        }
        else if (TextContainSwitch(fixedText, "-fno-rtti"))
        {
          _cpprtti = tristate.off;
        }

        // But remove these switches as they are incompatible with PS3 options
        if (Toolchain == ToolchainType.PS3_GCC)
        {
          // Removes only the switches that the later ExceptionsAndRtti value fully expresses. For
          // example, GCC with exceptions on and RTTI off removes nothing, so -fno-rtti stays in
          // the text.
          if (_cppexcepts == tristate.off)
          {
            if (_cpprtti == tristate.off)
            {
              fixedText = RemoveSwitchFromText(fixedText, "-fno-exceptions");
              fixedText = RemoveSwitchFromText(fixedText, "-fno-rtti");
            }
            else
            {
              fixedText = RemoveSwitchFromText(fixedText, "-fno-exceptions");
              fixedText = RemoveSwitchFromText(fixedText, "-frtti");
            }
          }
          else
          {
            if (_cpprtti != tristate.off)
            {
              fixedText = RemoveSwitchFromText(fixedText, "-fexceptions");
              fixedText = RemoveSwitchFromText(fixedText, "-frtti");
            }
          }
        }
        else
        {
          // SPU gets no ExceptionsAndRtti property. Both "no" switches are still removed when both
          // are off, and other combinations are kept as text.
          if (_cppexcepts == tristate.off)
          {
            if (_cpprtti == tristate.off)
            {
              fixedText = RemoveSwitchFromText(fixedText, "-fno-exceptions");
              fixedText = RemoveSwitchFromText(fixedText, "-fno-rtti");
            }
          }
          // These section and stack-check properties are created only for SPU, not GCC.
          fixedText = ConvertSwitchToProperty(fixedText, "-ffunction-sections", "FunctionSections", "true", makeConditional, addopts);
          fixedText = ConvertSwitchToProperty(fixedText, "-fdata-sections", "DataSections", "true", makeConditional, addopts);
          fixedText = ConvertSwitchToProperty(fixedText, "-fstack-check", "StackCheck", "true", makeConditional, addopts);
        }
      }
      else if (Toolchain == ToolchainType.PS3_SNC)
      {
        // Optimizations
        fixedText = ConvertSwitchToProperty(fixedText, "-O3", "OptimizationLevel", "Level2", makeConditional, addopts);
        // For SNC, -O3, -O4 and -O5 all collapse to Level2, and -Od maps to Leveld.
        fixedText = ConvertSwitchToProperty(fixedText, "-O4", "OptimizationLevel", "Level2", makeConditional, addopts);
        fixedText = ConvertSwitchToProperty(fixedText, "-O5", "OptimizationLevel", "Level2", makeConditional, addopts);
        fixedText = ConvertSwitchToProperty(fixedText, "-Od", "OptimizationLevel", "Leveld", makeConditional, addopts);

        // Warnings
        fixedText = ConvertSwitchToProperty(fixedText, "-Xdiag=0", "Warnings", "TurnOffWarnings", makeConditional, addopts);
        fixedText = ConvertSwitchToProperty(fixedText, "-Xdiag=2", "Warnings", "WarningsAndRemarks", makeConditional, addopts);
        fixedText = ConvertSwitchToProperty(fixedText, "-Xquit=1", "TreatMessagesasErrors", "WarningsAsErrors", makeConditional, addopts);
        fixedText = ConvertSwitchToProperty(fixedText, "-Xquit=2", "TreatMessagesasErrors", "BothAsErrors", makeConditional, addopts);

        // Misc
        fixedText = ConvertSwitchToProperty(fixedText, "-Xfastmath=1", "FastMath", "true", makeConditional, addopts);
        fixedText = ConvertSwitchToProperty(fixedText, "-Xfastmath=0", "FastMath", "false", makeConditional, addopts);

        // But remove these switches as not supported in build
        fixedText = RemoveSwitchFromText(fixedText, "-Xdiag=1");
        // These three switches are dropped without creating any property.
        fixedText = RemoveSwitchFromText(fixedText, "-Xquit=0");
        fixedText = RemoveSwitchFromText(fixedText, "-Xc+=c99");

        // PCH
        bool pchFineElsewhere = false;
        // A fixed default file name converts straight to Create. Any other --create_pch=value also
        // stores the file path. pchFineElsewhere records that this text set its own PCH mode.
        if (TextContainSwitch(fixedText, "--create_pch=\"$(IntDir)$(TargetName).pch\""))
        {
          // These don't appear any more, we always name the file see below
          fixedText = ConvertSwitchToProperty(fixedText, "--create_pch=\"$(IntDir)$(TargetName).pch\"", "PrecompiledHeader", "Create", makeConditional, addopts);
          pchFineElsewhere = true;
        }
        else if (TextContainSwitchWithValue(fixedText, "--create_pch", "="))
        {
          // Always expect these now
          System.Diagnostics.Debug.Assert(!makeConditional);

          // The raw value, quotes included, is passed to RemoveSwitchAndValueFromText so it
          // matches the text, while the property gets the quote-stripped path. For example,
          // --create_pch="$(IntDir)x.pch" stores $(IntDir)x.pch.
          string pchFile = GetSwitchValue(fixedText, "--create_pch", "=");
          if (pchFile != null)
          {
            // PCH file maybe references a config macro, so can not statically work out for the project
            string pchOutFile = pchFile.Trim(new char[] { '"' });
            CreateNewProperty("PrecompiledHeader", "Create", makeConditional, addopts);
            CreateNewProperty("PrecompiledHeaderOutputFile", pchOutFile, makeConditional, addopts);
            fixedText = RemoveSwitchAndValueFromText(fixedText, "--create_pch", pchFile, "=");
          }
          pchFineElsewhere = true;
        }
        if (TextContainSwitch(fixedText, "--use_pch=\"$(IntDir)$(TargetName).pch\""))
        {
          // These don't appear any more, we always name the file see below
          fixedText = ConvertSwitchToProperty(fixedText, "--use_pch=\"$(IntDir)$(TargetName).pch\"", "PrecompiledHeader", "Use", makeConditional, addopts);
          // The flag is set only by an unconditional call, so the configuration-level pass must
          // run before the conditional ones for the NotUsing rule below to fire.
          if (!fixupHasConditions)
          {
            _projConfUsingPch = true;
          }
        }
        else if (TextContainSwitchWithValue(fixedText, "--use_pch", "="))
        {
          // Always expect these now
          System.Diagnostics.Debug.Assert(!makeConditional);

          string pchFile = GetSwitchValue(fixedText, "--use_pch", "=");
          if (pchFile != null)
          {
            // PCH file maybe references a config macro, so can not statically work out for the project
            string pchInFile = pchFile.Trim(new char[] { '"' });
            CreateNewProperty("PrecompiledHeader", "Use", makeConditional, addopts);
            CreateNewProperty("PrecompiledHeaderOutputFile", pchInFile, makeConditional, addopts);
            fixedText = RemoveSwitchAndValueFromText(fixedText, "--use_pch", pchFile, "=");
          }
          if (!fixupHasConditions)
          {
            _projConfUsingPch = true;
          }
        }
        else if (fixupHasConditions && !pchFineElsewhere && _projConfUsingPch)
        {
          // A conditional node with no PCH switch of its own, under a configuration that uses PCH,
          // is marked NotUsing explicitly so it does not inherit Use.
          CreateNewProperty("PrecompiledHeader", "NotUsing", true, addopts);
        }

        // Also get cppexcepts & cpprtti changes ready for mapping to ExceptionsAndRtti
        if (TextContainSwitch(fixedText, "-Xc-=exceptions"))
        {
          // The same precedence as the GCC block: the off switch wins for exceptions, the on
          // switch wins for RTTI.
          _cppexcepts = tristate.off;
        }
        else if (TextContainSwitch(fixedText, "-Xc+=exceptions"))
        {
          _cppexcepts = tristate.on;
        }
        if (TextContainSwitch(fixedText, "-Xc+=rtti"))
        {
          _cpprtti = tristate.on;
        }
        else if (TextContainSwitch(fixedText, "-Xc-=rtti"))
        {
          _cpprtti = tristate.off;
        }

        // But do remove these switches, again incompatible
        if (_cppexcepts == tristate.on)
        {
          // Mirrors the SNC mapping in FixupExceptsAndRtti: exceptions on with RTTI off keeps both
          // switches in the text.
          if (_cpprtti != tristate.off)
          {
            fixedText = RemoveSwitchFromText(fixedText, "-Xc+=exceptions");
            fixedText = RemoveSwitchFromText(fixedText, "-Xc+=rtti");
          }
        }
        else
        {
          if (_cpprtti == tristate.off)
          {
            fixedText = RemoveSwitchFromText(fixedText, "-Xc-=exceptions");
            fixedText = RemoveSwitchFromText(fixedText, "-Xc-=rtti");
          }
          else
          {
            fixedText = RemoveSwitchFromText(fixedText, "-Xc-=exceptions");
            fixedText = RemoveSwitchFromText(fixedText, "-Xc+=rtti");
          }
        }
      }

      // Remove remaining switches from equivalent PC configuration
      fixedText = RemoveWin32AddOpts(fixedText);

      // Save, checking for removal
      if (fixedText == "%(AdditionalOptions)")
      {
        // The text equals the bare inherit marker when every switch was converted or removed, so
        // the node is dropped instead of saved.
        addopts.ParentNode.RemoveChild(addopts);
      }
      else
      {
        addopts.InnerText = fixedText;
      }
    }

    /// <summary>
    /// Follows the same pattern as the compiler version, but every conversion is unconditional, and
    /// each toolchain has its own switch table. It reads _cppexcepts, so compiler options must
    /// already be converted.
    /// </summary>
    protected override void FixupLinkerAddOpts(XmlNode addopts)
    {
      string fixedText = FormatAddOpts(addopts.InnerText);

      if (Toolchain == ToolchainType.PS3_SNC)
      {
        // Clean up SONY specific options
        fixedText = RemoveSwitchFromText(fixedText, "--oformat=fself");
        fixedText = RemoveSwitchFromText(fixedText, "-oformat=fself");
        fixedText = RemoveSwitchFromText(fixedText, "-no-exceptions");

        // Create all other link properties from additional options
        fixedText = ConvertSwitchToProperty(fixedText, "-S", "InfoStripping", "StripDebug", false, addopts);
        fixedText = ConvertSwitchToProperty(fixedText, "-s", "InfoStripping", "StripSymsAndDebug", false, addopts);
        fixedText = ConvertSwitchToProperty(fixedText, "-strip-unused", "DataStripping", "StripFuncs", false, addopts);
        fixedText = ConvertSwitchToProperty(fixedText, "-strip-unused-data", "DataStripping", "StripFuncsAndData", false, addopts);
        // The full-map form is tried first because the plain -Map form is its prefix.
        fixedText = ConvertSwitchToProperty(fixedText, "-Map=\"$(OutDir)/$(TargetName).map\" -sn-full-map", "GenerateSnMapFile", "FullMapFile", false, addopts);
        fixedText = ConvertSwitchToProperty(fixedText, "-Map=\"$(OutDir)/$(TargetName).map\"", "GenerateSnMapFile", "NormalMapFile", false, addopts);

        if (_cppexcepts == tristate.on)
        {
          // --exceptions is removed only when the compiler options turned exceptions on.
          fixedText = RemoveSwitchFromText(fixedText, "--exceptions");
        }
      }
      else if (Toolchain == ToolchainType.PS3_GCC)
      {
        // Remove 'dead' options
        fixedText = RemoveSwitchFromText(fixedText, "-fno-rtti");
        fixedText = RemoveSwitchFromText(fixedText, "-fno-exceptions");

        // Create all link properties from additional options
        fixedText = ConvertSwitchToProperty(fixedText, "-mno-toc", "NoToc", "true", false, addopts);
        fixedText = ConvertSwitchToProperty(fixedText, "-Wl,-Map=\"$(OutDir)/$(TargetName).map\"", "GenerateSnMapFile", "NormalMapFile", false, addopts);
      }
      else if (Toolchain == ToolchainType.PS3_SPU)
      {
        fixedText = RemoveSwitchFromText(fixedText, "-fno-rtti");
        fixedText = RemoveSwitchFromText(fixedText, "-fno-exceptions");

        // Create all link properties from additional options
        fixedText = ConvertSwitchToProperty(fixedText, "-fstack-check", "StackCheck", "true", false, addopts);
        fixedText = ConvertSwitchToProperty(fixedText, "-Wl,--gc-sections", "GarbageCollection", "true", false, addopts);
        fixedText = ConvertSwitchToProperty(fixedText, "-Wl,-Map=\"$(OutDir)/$(TargetName).map\"", "GenerateMapFile", "true", false, addopts);
      }

      // Remove remaining switches from equivalent PC configuration
      fixedText = RemoveWin32AddOpts(fixedText);

      // Also these entries are allowed to have a custom linker script add it to additional options
      string uls = GetUserLinkerScriptItem();
      // The script is prepended after cleanup, so a configuration with a user linker script always
      // keeps its options node.
      if (!string.IsNullOrEmpty(uls))
      {
        fixedText = string.Format("-T {0} ", uls) + fixedText;
      }

      // Save, checking for removal
      if (fixedText == "%(AdditionalOptions)")
      {
        addopts.ParentNode.RemoveChild(addopts);
      }
      else
      {
        addopts.InnerText = fixedText;
      }
    }

    /// <summary>
    /// Only a single-line command (no CRLF) mentioning make_fself is removed. Multi-line commands
    /// are left untouched even if they mention it.
    /// </summary>
    protected void FixupPostBuild_PPU(string text)
    {
      if (!text.Contains("\r\n") && text.Contains("make_fself"))
      {
        // Single line and contains 'make_fself', this is the standard thing so we can remove it
        // Probably should check exactly, but we really want to kill this build step everywhere,
        // otherwise it will sign our files before they're built.
        _xmlFile.RemoveNode(_postbuild);
      }
    }

    /// <summary>
    /// Member names are written as XML values through ToString, so renaming a member changes the
    /// output. Auto means no --format switch was found and is never written.
    /// </summary>
    protected enum EmbedFormat
    {
      Auto,
      ELF,
      Binary,
      OvlyTable,
      JobBin2,
    }

    protected enum SpursType
    {
      NoSpurs,
      SpursInit,
      SpursJob,
      SpursTask,
      SpursPM,
    }

    /// <summary>
    /// Like EmbedFormat, names are written to the project; None means no strip mode and is never
    /// written.
    /// </summary>
    protected enum StripMode
    {
      None,
      Hard,
      Normal,
    }

    /// <summary>
    /// The first match wins, in the order elf, binary, ovlytable, jobbin2. These are plain
    /// substring tests, so "--format=elf32" would also count as ELF.
    /// </summary>
    protected EmbedFormat GetEmbedFormatFromText(string text)
    {
      if (text.Contains("--format=elf"))
      {
        return EmbedFormat.ELF;
      }
      else if (text.Contains("--format=binary"))
      {
        return EmbedFormat.Binary;
      }
      else if (text.Contains("--format=ovlytable"))
      {
        return EmbedFormat.OvlyTable;
      }
      else if (text.Contains("--format=jobbin2"))
      {
        return EmbedFormat.JobBin2;
      }
      return EmbedFormat.Auto;
    }

    protected StripMode GetStripModeFromText(string text)
    {
      if (text.Contains("--strip-mode=hard"))
      {
        return StripMode.Hard;
      }
      else if (text.Contains("--strip-mode=normal"))
      {
        return StripMode.Normal;
      }
      return StripMode.None;
    }

    protected bool GetConvVerboseFromText(string text)
    {
      return text.Contains("--verbose");
    }

    /// <summary>
    /// Keeps only "--" tokens not decoded by the other helpers. Example: "--format=elf --foo=1
    /// in.elf out.o" gives "--foo=1"; file names and single-dash switches are dropped.
    /// </summary>
    protected string GetConvAddOptsFromText(string text)
    {
      string[] items = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      string result = "";

      foreach (string item in items)
      {
        if (item.StartsWith("--") &&
            !item.StartsWith("--format") &&
            !item.StartsWith("--strip-mode") &&
            item != "--verbose")
        {
          result += item + " ";
        }
      }

      return result.TrimEnd();
    }

    /// <summary>
    /// Decodes a single-line tool command into a SpuElfConversion element, then removes the
    /// post-build step.
    /// </summary>
    protected void FixupPostBuild_SPU(string text)
    {
      if (!text.Contains("\r\n") && text.Contains("spu_elf-to-ppu_obj"))
      {
        // Single line and contains 'spu_elf-to-ppu_obj'
        // We need to decode the options, cache for the project file, then remove this task
        int iStartPoint = text.IndexOf("spu_elf-to-ppu_obj");
        // Skips the tool name plus one separator character, and Math.Min keeps the index in range
        // when the name ends the command, giving an empty string. Example: "spu_elf-to-ppu_obj
        // --format=binary a.elf a.o" leaves "--format=binary a.elf a.o".
        text = text.Substring(Math.Min(iStartPoint + "spu_elf-to-ppu_obj".Length + 1, text.Length)).Trim();
        int iEndPoint = text.IndexOf("\r\n");
        if (iEndPoint != -1)
        {
          text = text.Substring(0, iEndPoint);
        }

        // Decode
        EmbedFormat convFormat = GetEmbedFormatFromText(text);
        StripMode convStripMode = GetStripModeFromText(text);
        string convText = GetConvAddOptsFromText(text);
        bool convVerbose = GetConvVerboseFromText(text);

        // The element is created only if at least one option was decoded; the post-build node is
        // removed in this branch either way.
        if (convFormat != EmbedFormat.Auto ||
            convStripMode != StripMode.None ||
            convVerbose ||
            !string.IsNullOrEmpty(convText))
        {
          // Create SpuElfConversion element in PropertyGroup for this config (we only need one from the first config)
          XmlNode propGroup = _postbuild.ParentNode;
          XmlElement conversion = CreateAndAddNewElement(propGroup, "SpuElfConversion", "", false);
          if (conversion != null)
          {
            if (convFormat != EmbedFormat.Auto)
            {
              CreateAndAddNewElement(conversion, "EmbedFormat", convFormat.ToString(), false);
            }
            if (convStripMode != StripMode.None)
            {
              CreateAndAddNewElement(conversion, "StripMode", convStripMode.ToString(), false);
            }
            if (convVerbose)
            {
              CreateAndAddNewElement(conversion, "VerboseMode", "true", false);
            }
            if (!string.IsNullOrEmpty(convText))
            {
              CreateAndAddNewElement(conversion, "AdditionalOptions", convText, false);
            }
          }
        }

        // Remove the postbuild event
        _xmlFile.RemoveNode(_postbuild);
      }
      else
      {
        // Likely these were created by previous version of the converter so just turn off in the new world
        XmlNode topProperties = GetTopGeneralPropertyGroup();
        // A command that does not match the single-line tool form is kept, and SPU ELF conversion
        // in the build is switched off.
        if (topProperties != null)
        {
          CreateAndAddNewElement(topProperties, "SpuElfConversionUseInBuild", "false", true);
        }
      }
    }

    /// <summary>
    /// Trim removes surrounding line breaks, so a single command that ends in CRLF still counts as
    /// single-line in the helpers. SNC and GCC take the PPU path; every other toolchain, including
    /// Other, takes the SPU path.
    /// </summary>
    protected override void FixupPostBuild()
    {
      if (_postbuild == null)
      {
        return;
      }

      XmlNode postCommand = _xmlFile.GetNamedChild(_postbuild, "Command");
      if (postCommand == null)
      {
        return;
      }

      string text = postCommand.InnerText;
      if (string.IsNullOrWhiteSpace(text))
      {
        return;
      }

      text = text.Trim();
      if (Toolchain == ToolchainType.PS3_SNC || Toolchain == ToolchainType.PS3_GCC)
      {
        FixupPostBuild_PPU(text);
      }
      else
      {
        FixupPostBuild_SPU(text);
      }
    }

    /// <summary>
    /// Turns a multi-SPURS SPU configuration into a static library built with the SPU toolset's
    /// multi-SPURS imports, and folds all link settings into the compile section.
    /// </summary>
    protected void FixupMultiSpurs()
    {
      if (!_multispurs)
      {
        return;
      }

      // Change import
      XmlNodeList importNodes = _xmlFile.GetNodes("/ms:Project/ms:Import");
      foreach (XmlNode importNode in importNodes)
      {
        XmlAttributeCollection attrs = importNode.Attributes;
        // Only the first attribute is checked, and only when it is named Project. Only the two
        // default C++ props and targets imports are swapped.
        if (attrs != null && attrs.Count > 0)
        {
          if (attrs[0].Name == "Project")
          {
            if (attrs[0].Value == "$(VCTargetsPath)\\Microsoft.Cpp.props")
            {
              attrs[0].Value = "$(VCTargetsPath)\\Platforms\\PS3\\PlatformToolsets\\SPU\\BELRAVEL.PS3.MultiSPURS.props";
            }
            else if (attrs[0].Value == "$(VCTargetsPath)\\Microsoft.Cpp.targets")
            {
              attrs[0].Value = "$(VCTargetsPath)\\Platforms\\PS3\\PlatformToolsets\\SPU\\BELRAVEL.PS3.MultiSPURS.targets";
            }
          }
        }
      }

      XmlNode confTypeNode = GetNodeForProperty("ConfigurationType");
      if (confTypeNode != null)
      {
        confTypeNode.InnerText = "StaticLibrary";
      }

      // We also need to fold in and re-work link options
      if (_clCompile != null && _link != null)
      {
        // Every link child is copied into the compile section. AdditionalOptions becomes
        // LdAdditionalOptions, with its inherit macro renamed to match. MidlCommandFile is decoded
        // into conversion settings, and any other child keeps its name and text.
        foreach (XmlNode linkChild in _link.ChildNodes)
        {
          string text = linkChild.InnerText;
          if (linkChild.Name == "AdditionalOptions")
          {
            text = text.Replace("%(AdditionalOptions)", "%(LdAdditionalOptions)");
            CreateAndAddNewElement(_clCompile, "LdAdditionalOptions", text, false);
          }
          else if (linkChild.Name == "MidlCommandFile")
          {
            EmbedFormat convFormat = GetEmbedFormatFromText(text);
            StripMode convStripMode = GetStripModeFromText(text);
            string convText = GetConvAddOptsFromText(text);
            bool convVerbose = GetConvVerboseFromText(text);

            if (convFormat != EmbedFormat.Auto)
            {
              CreateAndAddNewElement(_clCompile, "EmbedFormat", convFormat.ToString(), false);
            }
            if (convStripMode != StripMode.None)
            {
              CreateAndAddNewElement(_clCompile, "StripMode", convStripMode.ToString(), false);
            }
            if (convVerbose)
            {
              CreateAndAddNewElement(_clCompile, "VerboseMode", "true", false);
            }
            if (!string.IsNullOrEmpty(convText))
            {
              CreateAndAddNewElement(_clCompile, "ConvAdditionalOptions", convText, false);
            }
          }
          else
          {
            CreateAndAddNewElement(_clCompile, linkChild.Name, text, false);
          }
        }

        // Also, we no longer need the linker properties, so delete them
        _xmlFile.RemoveNode(_link);
        // _link is nulled after removal so later steps that test it see no linker section.
        _link = null;
      }
    }

    /// <summary>
    /// Must run after FixedupName is set, because the .user file condition is built from it.
    /// </summary>
    protected void DecodeGeneralProjectProperties()
    {
      // We've already stored general project properties as part of the option arrays for the first configuration - we now decode these.
      // The settings are the first thing in the ForcedUsingFiles option, with the actual configuration having folded on ';%(ForcedUsingFiles)' any other settings.

      XmlNode ufiles = _xmlFile.GetNamedChild(_clCompile, "ForcedUsingFiles");
      if (ufiles == null)
      {
        return;   // No decode information
      }
      string genText = ufiles.InnerText;
      if (string.IsNullOrEmpty(genText))
      {
        return;   // No decode information
      }
      // Example: "?DbgSaveProj\r?HomeDir=x;%(ForcedUsingFiles)" becomes
      // "?DbgSaveProj\r?HomeDir=x".
      genText = genText.Replace(";%(ForcedUsingFiles)", "");

      // Now decode this text
      ProcessGenProjProperyString(genText);

      // Remove this config info now, we've extracted what should be set as project configuration ('unique') properties
      RemoveElement(_clCompile, "ForcedUsingFiles");
    }

    /// <summary>
    /// Splits the encoded text on carriage returns and maps each "?Name=value" entry onto a
    /// debugger properties file for this configuration.
    /// </summary>
    protected void ProcessGenProjProperyString(string userEncoded)
    {
      string[] stringprops = userEncoded.Split(new string[] { "\r" }, StringSplitOptions.RemoveEmptyEntries);
      if (stringprops.Length == 0)
      {
        return;
      }

      // For FixedupName "Debug|PS3", this gives "'$(Configuration)|$(Platform)'=='Debug|PS3'".
      string condition = "'$(Configuration)|$(Platform)'=='" + FixedupName + "'";
      PS3DebuggerPropertiesFile filesdrone = new PS3DebuggerPropertiesFile(_xmlFile.FileName + ".user", condition);
      bool dbgSave = false;
      bool dbgDistributable = true;
      // Entries are matched by prefix, except ?DbgSaveProj and ?DisallowDBS, which must match
      // exactly. The value is everything after the first '='; with no '=', IndexOf gives -1 and
      // the whole entry becomes the value.
      foreach (string stringprop in stringprops)
      {
        // A failing entry is skipped and the remaining entries are still parsed.
        try
        {
          if (stringprop == "?DbgSaveProj")
          {
            dbgSave = true;
          }
          else if (stringprop.StartsWith("?DbgFilePath"))
          {
            // Quotes are stripped from the debug file path only; other values keep theirs.
            filesdrone.Command = stringprop.Substring(stringprop.IndexOf('=') + 1).Trim(new char[] { '"' });
          }
          else if (stringprop.StartsWith("?DbgElfArgs"))
          {
            filesdrone.CommandArguments = stringprop.Substring(stringprop.IndexOf('=') + 1);
          }
          else if (stringprop.StartsWith("?DbgCmdLine"))
          {
            filesdrone.DebugCommandLine = stringprop.Substring(stringprop.IndexOf('=') + 1);
          }
          else if (stringprop.StartsWith("?RunCmdLine"))
          {
            filesdrone.RunCommandLine = stringprop.Substring(stringprop.IndexOf('=') + 1);
          }
          else if (stringprop.StartsWith("?TunerCmdLine"))
          {
            filesdrone.TunerCommandLine = stringprop.Substring(stringprop.IndexOf('=') + 1);
          }
          else if (stringprop.StartsWith("?FileServDir"))
          {
            filesdrone.FileServingDir = stringprop.Substring(stringprop.IndexOf('=') + 1);
          }
          else if (stringprop.StartsWith("?HomeDir"))
          {
            filesdrone.HomeDirectory = stringprop.Substring(stringprop.IndexOf('=') + 1);
          }
          else if (stringprop.StartsWith("?ResetParam"))
          {
            // Only these four exact strings set ResetType; any other value leaves it unchanged.
            switch (stringprop.Substring(stringprop.IndexOf('=') + 1))
            {
              case "0x0000000000000000":
                filesdrone.ResetType = PS3DebuggerPropertiesFile.Reset.Soft;
                break;
              case "0x0000000000000001":
                filesdrone.ResetType = PS3DebuggerPropertiesFile.Reset.Hard;
                break;
              case "0x0000000000000002":
                filesdrone.ResetType = PS3DebuggerPropertiesFile.Reset.Quick;
                break;
              case "0x4000000000000000":
                filesdrone.ResetType = PS3DebuggerPropertiesFile.Reset.Exit;
                break;
            }
          }
          else if (stringprop.StartsWith("?ClearTTY"))
          {
            // Only the value "1" turns TTY clearing on; anything else sets it false.
            filesdrone.DebugCleanTty = (stringprop.Substring(stringprop.IndexOf('=') + 1) == "1");
          }
          else if (stringprop.StartsWith("?SnProjFilePath"))
          {
            filesdrone.DebugProjectFile = stringprop.Substring(stringprop.IndexOf('=') + 1);
          }
          else if (stringprop == "?DisallowDBS")
          {
            dbgDistributable = false;
          }
          // Else we ignore - misleading user properties may still exist (e.g. Reset=?Reset??Reset=DI)
        }
        catch (Exception)
        {
          // Just do not parse in this case
        }
      }

      // Only save if we found something to save
      if (dbgSave)
      {
        // Properties are filled in regardless, but the .user file is written only when
        // ?DbgSaveProj was present.
        filesdrone.WritePropertiesToUserFile();
      }

      if (!dbgDistributable)
      {
        // Distributable is written only to turn it off; the default of true adds nothing.
        CreateAndAddNewElement(_clCompile, "Distributable", "false", false);
      }
    }

    /// <summary>
    /// The constructor uses this to decide NeedsFixingup, and TransformName uses it as the new
    /// platform part.
    /// </summary>
    protected override string PlatformName { get { return "PS3"; } }
  }
}
