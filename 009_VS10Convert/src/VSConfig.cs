using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;



namespace VS10Convert
{
	/// <summary>
	/// Converts one Win32 configuration of one project file in place. Subclasses supply
	/// PlatformName and the platform-specific fixups. FixupConfiguration is meant to run once per
	/// instance.
	/// </summary>
	abstract public class VSConfig
	{
		//  Test if a Name is applicable to this platform.  Returns null if not
		public static VSConfig CreatePlatformConfig( string Name, XmlFile ProjFile )
		{
			// Only configurations whose name ends in "|Win32" are converted. The check is
			// case-sensitive.
			if( !Name.EndsWith("|Win32") )
			{
				return null;
			}

			var groups = ProjFile.GetNodes("/ms:Project/ms:ItemDefinitionGroup");
			System.Xml.XmlNode rightITG = null;
			// Conditions are matched by exact string comparison. "Debug|Win32" gives
			// '$(Configuration)|$(Platform)'=='Debug|Win32', and a Condition written with
			// different spacing or quoting never matches.
			string conditionalText = "'$(Configuration)|$(Platform)'=='"+Name+"'";
			foreach( XmlNode node in groups )
			{
				XmlAttributeCollection atts = node.Attributes;
				if( atts != null )
				{
					for( int i=0; i<atts.Count; i++ )
					{
						if( atts[i].Name == "Condition" &&
							atts[i].Value == conditionalText )
						{
							var children = node.ChildNodes;
							foreach( XmlNode child in children )
							{
								if( child.Name == "ClCompile" )
								{
									// If several matching groups have a ClCompile, the last one
									// wins.
									rightITG = child;
								}
							}
						}
					}
				}
			}

			if( rightITG != null )
			{
				var prepro = ProjFile.GetNamedChild(rightITG,"PreprocessorDefinitions");
				if( prepro != null )
				{
					string text = prepro.InnerText;
					// These are substring tests, and the first class checked wins when the defines
					// contain both tokens.
					if (text.Contains("SN_TARGET_PS3") || text.Contains("SN_TARGET_PS3_SPU"))
					{
						return new VSConfig_PS3( Name, ProjFile );
					}
					else if (text.Contains("SN_TARGET_PSP2"))
					{
						return new VSConfig_NGP(Name, ProjFile);
					}
					// A matching configuration whose defines name no known target is not
					// converted.
					return null;
				}
			}
			return null;
		}

		public VSConfig(string Name, XmlFile ProjFile)
		{
			this.Name = Name;
			this.FixedupName = Name;
			WasFixedup = false;
			NeedsFixingup = false;
			_conditionalText = "'$(Configuration)|$(Platform)'=='"+Name+"'";
			_xmlFile = ProjFile;
			// FetchXmlGroups uses _conditionalText and _xmlFile, so both must be set before this
			// call.
			FetchXmlGroups();
		}

		public string Name { get; protected set; }
		public bool NeedsFixingup { get; protected set; }
		public bool WasFixedup { get; protected set; }
		public string FixedupName { get; protected set; }

		//  This function is used several places to revert any MSVC mangled characters back to normal
		protected string RevertVsMangledChars(string text)
		{
			//  This will mean that any %3b that should *actually* be %3b will be wrong

			text = text.Replace("%3b", ";");
			text = text.Replace("%40", "@");
			return text;
		}

		public virtual void FixupConfiguration()
		{
			this.FixedupName = TransformName(this.Name);
			FixupGeneralProperties();
			FixupCompilerProperties();
			FixupItems();
			FixupLinkerProperties();
			FixupLibProperties();
			FixupProjectOutput();
			FixupPostBuild();

			RemoveUnusedCompilerProperties();
			RemoveUnusedLinkerProperties();
			RemoveUnusedLibrarianProperties();
			FixupPlatform();
			FixupAllConditionalNodes();
			WasFixedup = true;
		}

		public virtual string TransformName( string OldName )
		{
			string[] oldPieces = OldName.Split(new char[] {'|'});
			// For example, "Release|Win32" becomes "Release|" followed by PlatformName. Anything
			// after a second '|' is dropped, and a name without '|' gets the platform appended.
			string newName = oldPieces[0] + "|" + PlatformName;
			return newName;
		}

		virtual protected void PreGeneralFixupClean()
		{
			XmlNode node = GetTopPropertyGroupForConfig();
			if( node != null )
			{
				//  Get rid of MFC & ATL settings - they should be from using the CMake VS generator
				RemoveElement(node, "UseOfMfc");
				RemoveElement(node, "UseOfAtl");
				RemoveElement(node, "CharacterSet");
				RemoveElement(node, "CLRSupport");
				RemoveElement(node, "WholeProgramOptimization");
				RemoveElement(node, "UseDebugLibraries"); 
			}
		}

		virtual protected void FixupGeneralProperties()
		{
			PreGeneralFixupClean();

			//  Remove particular quirks that get lost as ^s in the path back to CMake
			//  Hopefully fixes being unable to delete some .obj/.o files that it generates
			XmlNode node = GetNodeForProperty("ExtensionsToDeleteOnClean");
			if (node != null)
			{
				// For example, "*.obj%3b*.o" becomes "*.obj;*.o;$(ExtensionsToDeleteOnClean)".
				// Appending the macro keeps the inherited list, but running this again would
				// append it a second time.
				string extns = RevertVsMangledChars(node.InnerText.Trim());
				// This is a single pass, so ";;;" becomes ";" but ";;" is left as is.
				extns = extns.Replace(";;;", ";");
				extns += ";$(ExtensionsToDeleteOnClean)";
				node.InnerText = extns;
			}

			node = GetNodeForProperty( "OutDir" );
			if( node!=null )
			{
				string origVal = node.InnerText;
				node.InnerText = CleanUpPath(origVal);
			}
			node = GetNodeForProperty( "IntDir" );
			if( node!=null )
			{
				string origVal = node.InnerText;
				node.InnerText = CleanUpPath(origVal);
			}
		}

		protected virtual void FixupCompilerProperties()
		{
			//  There were no ClCompile nodes, so don't try to fix them
			if (_clCompile == null)
			{
				return;
			}

			CleanReusedCompilerProperties();

			XmlNode node = GetClAdditionalOptions();
			if( node!=null )
			{
				FixupCompilerAddOpts( node, false );
			}

			XmlNode prepro = _xmlFile.GetNamedChild(_clCompile, "PreprocessorDefinitions");
			if( prepro != null )
			{
				FixupPreprocessor( prepro, false );
			}

			XmlNode compileas = _xmlFile.GetNamedChild(_clCompile, "CompileAs");
			if (compileas != null)
			{
				FixupCompileAs(compileas);
			}

			XmlNode addincdirs = _xmlFile.GetNamedChild(_clCompile, "AdditionalIncludeDirectories");
			if (addincdirs != null)
			{
				FixupAdditionalIncludeDirectories(addincdirs);
			}
		}


		//  Fix up those compiler properties that are written in all configurations in VS, 
		//  even when they are impossible.
		virtual protected void CleanReusedCompilerProperties()
		{
			CleanReusedCompilerPropertiesCl(_clCompile, false);
			foreach( XmlNode node in _clItems )
			{
				XmlNodeList children = node.ChildNodes;
				// Items without children carry no per-configuration metadata to clean.
				if (children.Count > 0)
				{
					CleanReusedCompilerPropertiesCl(node, true);
				}
			}
		}

		virtual protected void CleanReusedCompilerPropertiesCl(XmlNode cl, bool conditioned)
		{
			// PrecompiledHeaderOutputFile is not a supported property
			if (conditioned)
			{
				// These are removed only when conditioned on this configuration, so other
				// configurations' metadata survives.
				RemoveConditionedElement(cl, "PrecompiledHeaderOutputFile");
				RemoveConditionedElement(cl, "PrecompiledHeader");
			}
			else
			{
				RemoveElement(cl, "PrecompiledHeaderOutputFile");
				RemoveElement(cl, "PrecompiledHeader");
			}
		}

		//  Remove/replace compiler properties that are Win-only - old VC++ 8.0 properties we've basically 
		//  replaced with better versions
		virtual protected void RemoveUnusedCompilerProperties()
		{
			RemoveUnusedCompilerPropertiesCl(_clCompile, false);
			foreach (XmlNode node in _clItems)
			{
				XmlNodeList children = node.ChildNodes;
				if (children.Count > 0)
				{
					RemoveUnusedCompilerPropertiesCl(node, true);
				}
			}
		}
		virtual protected void RemoveUnusedCompilerPropertiesCl(XmlNode cl, bool conditioned)
		{
			if( cl == null )
			{
				return;
			}
			string[] removeList = new string[] { "DebugInformationFormat", 
							   "CompileAsManaged",
							   "SuppressStartupBanner", 
							   "WarningLevel",
							   "TreatWarningAsError",
							   "Optimization",
							   "InlineFunctionExpansion",
							   "IntrinsicFunctions",
							   "FavorSizeOrSpeed",
							   "OmitFramePointers",
							   "EnableFiberSafeOptimizations",
							   "WholeProgramOptimization",
							   "UndefineAllPreprocessorDefinitions",
							   "IgnoreStandardIncludePath", 
							   "PreprocessToFile",
							   "PreprocessSuppressLineNumbers",
							   "PreprocessKeepComments",
							   "StringPooling",
							   "MinimalRebuild",
							   "ExceptionHandling",
							   "SmallerTypeCheck",
							   "BasicRuntimeChecks",
							   "RuntimeLibrary",
							   "StructMemberAlignment",
							   "BufferSecurityCheck",
							   "FunctionLevelLinking",
							   "EnableEnhancedInstructionSet",
							   "FloatingPointModel",
							   "FloatingPointExceptions",
							   "CreateHotpatchableImage",
							   "DisableLanguageExtensions",
							   "TreatWChar_tAsBuiltInType",
							   "ForceConformanceInForLoopScope",
							   "RuntimeTypeInfo",
							   "OpenMPSupport",
							   "PrecompiledHeaderFile",
							   "ExpandAttributedSource",
							   "AssemblerOutput",
							   "AssemblerListingLocation",
							   "ProgramDataBaseFileName",
							   "GenerateXMLDocumentationFiles",
							   "XMLDocumentationFileName",
							   "BrowseInformation",
							   "BrowseInformationFile",
							   "CallingConvention",
							   "CompileAs",
							   "ShowIncludes",
							   "UseFullPaths",
							   "OmitDefaultLibName",
							   "ErrorReporting",
							   "TreatSpecificWarningsAsErrors",
							   "UseUnicodeForAssemblerListing" };

			if (conditioned)
			{
				foreach (string node in removeList)
				{
					RemoveConditionedElement(cl, node);
				}
			}
			else
			{
				foreach (string node in removeList)
				{
					RemoveElement(cl, node);
				}
			}
		}
		
		virtual protected void FixupCompilerAddOpts( XmlNode addopts, bool makeConditional )
		{
			string text = FormatAddOpts(addopts.InnerText);

			text = RemoveWin32AddOpts(text);

			//  OK, we should have the string ready, clean and neat.
			if (text == "%(AdditionalOptions)")
			{
				addopts.ParentNode.RemoveChild(addopts);
				return;
			}
			else
			{
				addopts.InnerText = text;
			}
		}

		protected virtual void FixupItems()
		{
			//  ClCompile items
			foreach (System.Xml.XmlNode outerNode in _clItems)
			{
				System.Xml.XmlNodeList children = outerNode.ChildNodes;
				if (0 != children.Count)
				{
					// A copy: the fix-ups remove metadata from the item while it is walked.
					foreach (System.Xml.XmlNode node in children.Cast<System.Xml.XmlNode>().ToList())
					{
						XmlAttributeCollection atts = node.Attributes;
						if (atts != null)
						{
							for (int i = 0; i < atts.Count; i++)
							{
								// Only metadata whose own Condition is this configuration is
								// fixed. Other configurations' metadata is left alone.
								if (atts[i].Name == "Condition" &&
									atts[i].Value == _conditionalText)
								{
									switch (node.Name)
									{
										case "AdditionalOptions":
											{
												FixupCompilerAddOpts(node, true);
											}
											break;
										case "PreprocessorDefinitions":
											{
												FixupPreprocessor(node, true);
											}
											break;
										case "CompileAs":
											{
												FixupCompileAs(node);
											}
											break;
										case "AdditionalIncludeDirectories":
											{
												FixupAdditionalIncludeDirectories(node);
											}
											break;
										default:
											break;
									}
								}
							}
						}
					}
				}
			}

			foreach( System.Xml.XmlNode node in _noneItems )
			{
				XmlAttributeCollection atts = node.Attributes;
				for(int i=0; i<atts.Count; i++ )
				{
					if (atts[i].Name == "Include")
					{
						string name = atts[i].Value;
						XmlNode parent = node.ParentNode;
						if (parent != null)
						{
							// .obj and .o become Object, .lib and .a become Library, and .s
							// becomes ClCompile, all case-insensitive. Other None items are left
							// alone.
							if (name.EndsWith(".obj", System.StringComparison.CurrentCultureIgnoreCase) ||
								name.EndsWith(".o", System.StringComparison.CurrentCultureIgnoreCase))
							{
								// parent was read before removal because a detached node no longer
								// has a ParentNode. The replacement keeps the Include and goes at
								// the end of the same ItemGroup.
								RemoveElement(node);
								XmlElement elem = _xmlFile.CreateElement("Object", "", "ms");
								_xmlFile.SetAttribute(elem, "Include", name);
								parent.AppendChild(elem);
							}
							else if (name.EndsWith(".lib", System.StringComparison.CurrentCultureIgnoreCase) ||
								name.EndsWith(".a", System.StringComparison.CurrentCultureIgnoreCase))
							{
								RemoveElement(node);
								XmlElement elem = _xmlFile.CreateElement("Library", "", "ms");
								_xmlFile.SetAttribute(elem, "Include", name);
								parent.AppendChild(elem);
							}
							else if (name.EndsWith(".s", System.StringComparison.CurrentCultureIgnoreCase) )
							{
								//  Yes, that has to be converted to a ClCompile or it'll get ignored.
								RemoveElement(node);
								XmlElement elem = _xmlFile.CreateElement("ClCompile", "", "ms");
								_xmlFile.SetAttribute(elem, "Include", name);
								parent.AppendChild(elem);
							}
						}
					}
				}
			}
			// Converted nodes are detached, so the lists are emptied to keep later steps from
			// using them.
			_noneItems.Clear();
			foreach( XmlNode node in _cbItems )
			{
				XmlAttributeCollection atts = node.Attributes;
				for( int i=0; i<atts.Count; i++ )
				{
					// This EndsWith is case-sensitive.
					if( atts[i].Name=="Include" && atts[i].Value.EndsWith("vsi.nul") )
					{
						// Remove these, since they become detrimental.
						XmlNode parent = node.ParentNode;
						if( parent != null )
						{
							RemoveElement(node);
						}
					}
				}
			}
			_cbItems.Clear();
		}

		protected virtual void CleanReusedLinkerProperties()
		{
		}

		virtual protected void RemoveUnusedLinkerProperties()
		{
			if (_link == null)
			{
				return;
			}
			string[] removeList = new string[] { "ShowProgress",
							   "Version",
							   "LinkIncremental",
							   "SuppressStartupBanner",
							   "IgnoreImportLibrary",
							   "RegisterOutput",
							   "PerUserRedirection",
							   "LinkStatus",
							   "TreatLinkerWarningAsErrors", 
							   "ForceFileOutput",
							   "CreateHotPatchableImage",
							   "SpecifySectionAttributes",
							   "IgnoreAllDefaultLibraries",
							   "IgnoreSpecificDefaultLibraries",
							   "ModuleDefinitionFile",
							   "AddModuleNamesToAssembly",
							   "EmbedManagedResourceFile",
							   "ForceSymbolReferences",
							   "DelayLoadDLLs",
							   "AssemblyLinkResource",
							   "GenerateManifest",
							   "ManifestFile",
							   "AdditionalManifestDependencies",
							   "AllowIsolation",
							   "EnableUAC",
							   "UACExecutionLevel",
							   "UACUIAccess",
							   "GenerateDebugInformation",
							   "ProgramDatabaseFile",
							   "StripPrivateSymbols",
							   "MapExports",
							   "AssemblyDebug",
							   "SubSystem",
							   "MinimumRequiredVersion",
							   "HeapReserveSize",
							   "HeapCommitSize",
							   "StackReserveSize",
							   "StackCommitSize",
							   "LargeAddressAware",
							   "TerminalServerAware",
							   "SwapRunFromCD",
							   "SwapRunFromNET",
							   "Driver",
							   "OptimizeReferences",
							   "EnableCOMDATFolding",
							   "FunctionOrder",
							   "ProfileGuidedDatabase",
							   "LinkTimeCodeGeneration",
							   "MidlCommandFile",
							   "IgnoreEmbeddedIDL",
							   "MergedIDLBaseFileName",
							   "TypeLibraryFile",
							   "TypeLibraryResourceID",
							   "EntryPointSymbol",
							   "NoEntryPoint",
							   "SetChecksum",
							   "BaseAddress",
							   "RandomizedBaseAddress",
							   "FixedBaseAddress",
							   "DataExecutionPrevention",
							   "TurnOffAssemblyGeneration",
							   "SupportUnloadOfDelayLoadedDLL",
							   "SupportNobindOfDelayLoadedDLL",
							   "ImportLibrary",
							   "MergeSections",
							   "TargetMachine",
							   "Profile",
							   "CLRThreadAttribute",
							   "CLRImageType",
							   "KeyFile",
							   "KeyContainer",
							   "DelaySign",
							   "CLRUnmanagedCodeCheck",
							   "LinkErrorReporting",
							   "SectionAlignment",
							   "CLRSupportLastError",
							   "ImageHasSafeExceptionHandlers" };
			foreach (string node in removeList)
			{
				RemoveElement(_link, node);
			}
		}

		protected virtual void FixupLinkerProperties()
		{
			//  There were no Link nodes, so don't try to fix it
			if (_link == null)
			{
				return;
			}

			CleanReusedLinkerProperties();
			XmlNode node = GetLinkAdditionalOptions();
			if( node!=null )
			{
				FixupLinkerAddOpts( node );
			}

			//  Fix linker additional paths
			XmlNode addPathNode = _xmlFile.GetNamedChild(_link, "AdditionalLibraryDirectories");
			if (addPathNode != null)
			{
				string addPaths = addPathNode.InnerText;
				// This is an exact comparison without trimming, so surrounding whitespace keeps
				// the node.
				if (addPaths == "%(AdditionalLibraryDirectories)")
				{
					_link.RemoveChild(addPathNode);
				}
			}

			//  Fix linker additional libraries
			XmlNode addLibsNode = _xmlFile.GetNamedChild(_link, "AdditionalDependencies");
			if (addLibsNode != null)
			{
				string addLibs = RevertVsMangledChars(addLibsNode.InnerText.Trim());
				if (addLibs == "%(AdditionalDependencies)")
				{
					_link.RemoveChild(addLibsNode);
					return;
				}
				else
				{
					addLibsNode.InnerText = addLibs;
				}
			}
		}

		protected string GetUserLinkerScriptItem()
		{
			string linkerScript = "";
			XmlNodeList nodes = _xmlFile.GetNodes("/ms:Project/ms:ItemGroup/ms:None");
			foreach (System.Xml.XmlNode node in nodes)
			{
				XmlAttributeCollection atts = node.Attributes;
				for (int i = 0; i < atts.Count; i++)
				{
					if (atts[i].Name == "Include")
					{
						string name = atts[i].Value;
						XmlNode parent = node.ParentNode;
						if (parent != null)
						{
							if (name.EndsWith(".ld", System.StringComparison.CurrentCultureIgnoreCase))
							{
								// The break only leaves the attribute loop. A later .ld item
								// overwrites this one, so the last one in document order is used.
								// A name with spaces is quoted: my link.ld becomes "my link.ld".
								linkerScript = (name.Contains(" ")) ? string.Format("\"{0}\"", name) : name;
								break;
							}
						}
					}
				}
			}
			return linkerScript;
		}

		protected virtual void FixupLinkerAddOpts( XmlNode addopts ) 
		{
			string text = FormatAddOpts(addopts.InnerText);

			text = RemoveWin32AddOpts(text);

			string linkerScriptFile = GetUserLinkerScriptItem();
			if (!string.IsNullOrEmpty(linkerScriptFile))
			{
				// For example, script a.ld and options "-lm" give "-T a.ld -lm". With the script
				// prefixed, the text can no longer equal the bare macro, so the node is always
				// kept.
				text = string.Format("-T {0} ", linkerScriptFile) + text;
			}

			//  OK, we should have the string ready, clean and neat.
			if (text == "%(AdditionalOptions)")
			{
				addopts.ParentNode.RemoveChild(addopts);
				return;
			}
			else
			{
				addopts.InnerText = text;
			}
		}

		virtual protected void RemoveUnusedLibrarianProperties()
		{
			if (_lib == null)
			{
				return;
			}
			// Lib settings are left untouched when there is no Link node.
			if( _link==null )
			{
				//  Literally every property of lib and link overlaps, and you can quite happily attach
				//  link switches to a lib, so if there's no link_node, there's probably no lib_node
				return;
			}
			string[] removeList = new string[] { "AdditionalLibraryDirectories",
							   "SuppressStartupBanner",
							   "ModuleDefinitionFile",
							   "IgnoreAllDefaultLibraries",
							   "IgnoreSpecificDefaultLibraries",
							   "ExportNamedFunctions",
							   "ForceSymbolReferences",
							   "UseUnicodeResponseFiles",
							   "ErrorReporting",
							   "TreatLibWarningAsErrors",
							   "TargetMachine",
							   "SubSystem",
							   "MinimumRequiredVersion",
							   "RemoveObjects",
							   "Verbose",
							   "Name",
							   "LinkTimeCodeGeneration" };
			foreach (string node in removeList)
			{
				RemoveElement(_lib, node);
			}
		}

		virtual protected void FixupLibProperties()
		{
			if (_lib == null)
			{
				return;
			}
			//  Fix linker additional libraries
			XmlNode addLibsNode = _xmlFile.GetNamedChild(_lib, "AdditionalDependencies");
			if (addLibsNode != null)
			{
				if (addLibsNode.InnerText == "%(AdditionalDependencies)")
				{
					_lib.RemoveChild(addLibsNode);
				}
			}

			XmlNode darkNode = _xmlFile.GetNamedChild(_lib, "SuppressStartupBanner");
			if (darkNode != null)
			{
				// This is an exact, case-sensitive comparison. In every case the node itself is
				// removed below.
				if (darkNode.InnerText == "false")
				{
					var linkDepNode = _xmlFile.GetNamedChild(_lib, "ProjectReference");
					if (linkDepNode == null)
					{
						// The new ProjectReference is an unconditioned sibling of Lib in the same
						// ItemDefinitionGroup.
						linkDepNode = CreateAndAddNewElement(_lib.ParentNode, "ProjectReference", "", false);
					}
					CreateAndAddNewElement(linkDepNode, "LinkLibraryDependencies", "true", false);
				}
				_lib.RemoveChild(darkNode);	//  Actually literally duplicated as a Link setting, but more normal for the lib settings to win
			}

			XmlNode liv = GetLibAdditionalOptions();
			if (liv != null)
			{
				// Lib AdditionalOptions is removed whole, not cleaned.
				_lib.RemoveChild(liv);
			}
		}

		virtual protected void FixupProjectOutput()
		{
			XmlNode outNode = null;
			// Link's OutputFile takes precedence over Lib's when both exist.
			if (_link != null)
			{
				outNode = _xmlFile.GetNamedChild(_link, "OutputFile");
			} 
			else if (_lib != null)
			{
				outNode = _xmlFile.GetNamedChild(_lib, "OutputFile");
			}

			if (outNode == null)
			{
				return;
			}

			string path = CleanUpPath(outNode.InnerText);
			// This adds a backslash after any macro ending in "Dir)" so that the split below finds
			// it. For example, "$(OutDir)lib\foo.a" becomes "$(OutDir)\lib\foo.a", giving the
			// directory "$(OutDir)lib\" and the name "foo".
			path = path.Replace("Dir)", "Dir)\\");

			//  Deconstruct path
			string outputDir = "";	//  Default to (sln) output dir
			string outFilename = "";

			int posSlash = path.LastIndexOf('\\');
			if (posSlash == -1)
			{
				//  Whole string is the filename
				outputDir = ".\\";
				string foo = path;
				// Only the last extension is stripped, so "a.b.lib" becomes "a.b". A name with no
				// dot is kept whole.
				int posDot = foo.LastIndexOf('.');
				if (posDot != -1)
				{
					foo = foo.Substring(0, posDot);
				}
				outFilename = foo;
			}
			else
			{
				outputDir = path.Substring(0,posSlash);
				// This undoes the backslash added above, so the directory keeps its original form.
				outputDir = outputDir.Replace("Dir)\\", "Dir)");
				if (!outputDir.EndsWith("\\"))
				{
					outputDir += "\\";
				}
				string foo = path.Substring(posSlash+1);
				int posDot = foo.LastIndexOf('.');
				if (posDot != -1)
				{
					foo = foo.Substring(0, posDot);
				}
				outFilename = foo;
			}

			// Any directory containing $(OutDir) is dropped, including subfolders under it, and
			// the existing OutDir is left as is.
			if (string.IsNullOrWhiteSpace(outputDir) || outputDir.Contains("$(OutDir)"))
			{
				outputDir = "";	// Output to the default OutDir for the project.
			}
			else
			{
				XmlNode subNode = GetNodeForProperty("OutDir");
				if (subNode != null)
				{
					subNode.InnerText = outputDir;
				}
				else
				{
					subNode = CreateAndAddNewElement(GetTopGeneralPropertyGroup(), "OutDir", outputDir, true);
				}
			}
			// OutputFile is removed only when a TargetName was derived. A path ending in a
			// backslash keeps its OutputFile, even though OutDir may already have been written.
			if (!string.IsNullOrWhiteSpace(outFilename))
			{
				XmlNode subNode = GetNodeForProperty("TargetName");
				if (subNode != null)
				{
					subNode.InnerText = outFilename;
				}
				else
				{
					subNode = CreateAndAddNewElement(GetTopGeneralPropertyGroup(), "TargetName", outFilename, true);
				}

				if (outputDir == "")
				{
					System.Console.WriteLine(string.Format("OutputFile: \"{0}\" -> TargetName: \"{1}\"", outNode.InnerText, outFilename));
				}
				else
				{
					System.Console.WriteLine(string.Format("OutputFile: \"{0}\" -> OutDir: \"{1}\", TargetName: \"{2}\"", outNode.InnerText, outputDir, outFilename));
				}
				RemoveElement(outNode);
			}
		}
		virtual protected void FixupPostBuild()
		{
		}

		//  Internals
		//  A configuration consists of the PropertyGroup with an attribute and then every property
		//  written underneath its Condition as a text node (when we're done, there will be some groups
		//  left with the Configuration Label but no condition, cunningly disguised as empty).

		//  An item group has an id of ClCompile or Link, which is applied to all child nodes
		protected void FetchXmlGroups()
		{
			//  Handle ItemDefinitionGroups - contain children named ClCompile, Link, Lib
			var groups = _xmlFile.GetNodes("/ms:Project/ms:ItemDefinitionGroup");
			_clCompile = null;
			foreach( XmlNode node in groups )
			{
				XmlAttributeCollection atts = node.Attributes;
				if( atts != null )
				{
					for( int i=0; i<atts.Count; i++ )
					{
						if( atts[i].Name == "Condition" &&
							atts[i].Value == _conditionalText )
						{
							var children = node.ChildNodes;
							foreach( XmlNode child in children )
							{
								switch( child.Name )
								{
									case "ClCompile":
										_clCompile = child;
										break;
									case "Link":
										_link = child;
										break;
									case "Lib":
										_lib = child;
										break;
									case "PostBuildEvent":
										_postbuild = child;
										break;
								}
							}
							// Only the first matching Condition per group is used. Later matching
							// groups overwrite earlier children.
							break;
						}
					}
				}
			}

			//  The nodes stay writeable via node.InnerText, so this snapshot is fine
			_condProps.Clear();

			//  Handle PropertyGroups, the most tricky. Child PropertyGroups have conditional attributes
			var pgs = _xmlFile.GetNodes("/ms:Project/ms:PropertyGroup");
			foreach( System.Xml.XmlNode pgNode in pgs )
			{
				System.Xml.XmlAttributeCollection atts = pgNode.Attributes;
				if( atts!=null && atts.Count > 0 )
				{
					for( int i=0; i<atts.Count; i++ )
					{
						if( atts[i].Name == "Condition" &&
							atts[i].Value == _conditionalText )
						{
							//  A PropertyGroup with a correct conditional attribute.
							//  The PropertyGroup node will be deleted, the properties within will be modified
							//  and reused.
							for( int j=0; j<pgNode.ChildNodes.Count; j++ )
							{
								_condProps.Add( pgNode.ChildNodes[j] );
							}
							break;
						}
					}
				}
				else
				{
					//  These can be <pg><prop x=y attr1 condtn>value</pg>,
					//  So even if pg.attributes.count==0, that doesn't mean we can just recurse all the leaves
					for( int i=0; i<pgNode.ChildNodes.Count; i++ )
					{
						System.Xml.XmlNode child = pgNode.ChildNodes[i];
						atts = child.Attributes;
						if( atts != null )
						{
							for( int j=0; j<atts.Count; j++ )
							{
								if( atts[j].Name == "Condition" &&
									atts[j].Value == _conditionalText )
								{
									//  A property with its own attribute, not all properties in the PropertyGroup
									//  are conditional, e.g. check the VS2010 Win8 upgraded project condition on TargetName
									_condProps.Add( child );
									break;
								}
							}
						}
					}
				}
			}
			//  ItemGroup defintion for ClCompile, not ItemDefinition
			_clItems.Clear();
			var clNodes = _xmlFile.GetNodes("/ms:Project/ms:ItemGroup/ms:ClCompile");
			foreach( XmlNode node in clNodes )
			{
				_clItems.Add( node );
			}

			//  ItemGroup items of type None
			_noneItems.Clear();
			var noneNodes = _xmlFile.GetNodes("/ms:Project/ms:ItemGroup/ms:None");
			foreach( XmlNode node in noneNodes )
			{
				_noneItems.Add( node );
			}
			_cbItems.Clear();
			var cbNodes = _xmlFile.GetNodes("/ms:Project/ms:ItemGroup/ms:CustomBuild");
			foreach( XmlNode node in cbNodes )
			{
				_cbItems.Add( node );
			}
		}

		protected XmlNode GetNodeForProperty( string PropName )
		{
			// The first match in document order wins.
			foreach( XmlNode node in _condProps )
			{
				if( node.Name == PropName )
				{
					return node;
				}
			}
			return null;
		}

		//  Returns true when text contains swtch at the beginning of a switch
		//  Assumes that swtch begins with either / or -, and no preceding letter should break it
		protected bool TextContainSwitch( string text, string swtch )
		{
			// Only the first occurrence is examined. "-gdwarf" with "-g" is false, and "-O2 -g"
			// with "-g" is true.
			if( !text.Contains( swtch ) )
			{
				return false;
			}
			int pos = text.IndexOf( swtch );
			//  If they're joined together, this could be also part of some other switch
			if( pos>0 && !String.IsNullOrWhiteSpace( text.Substring( pos-1, 1 ) ) )
			{
				return false;
			}
			//  If it's the end of a string or followed by a space, it's a switch, whether set or unset
			if( pos+swtch.Length >= text.Length || String.IsNullOrWhiteSpace(text.Substring( pos+swtch.Length, 1 ) ) )
			{
				return true;
			}
			return false;
		}
		//  Remove the switch and the following space, rather ignores the / or -
		protected string RemoveSwitchFromText( string text, string swtch )
		{
			if( !text.Contains( swtch ) )
			{
				return text;
			}
			int pos = text.IndexOf( swtch );
			//  If they're joined together, this could be also part of some other switch
			if( pos>0 && !String.IsNullOrWhiteSpace( text.Substring( pos-1, 1 ) ) )
			{
				return text;
			}
			//  If it's the end of a string or followed by a space, it's a switch, whether set or unset
			if( pos+swtch.Length >= text.Length )
			{
				//  Strip out the switch at the end of the string
				text = text.Remove( pos, swtch.Length );
			}
			else if( String.IsNullOrWhiteSpace(text.Substring( pos+swtch.Length, 1 ) ) )
			{
				//  Strip out the switch and the following space
				text = text.Remove( pos, swtch.Length+1 );
			}
			return text;
		}
		protected string RemoveSwitchAndValueFromText( string text, string swtch, string value, string separator="=" )
		{
			// For example, swtch "-O" and value "2" remove "-O=2" as one token.
			return RemoveSwitchFromText( text, swtch + separator + value );	//  Doesn't need any smarts
		}
		//  Determine if a switch with value is present in the text
		protected bool TextContainSwitchWithValue( string text, string swtch, string separator = "=" )
		{
			if (!text.Contains(swtch))
			{
				return false;
			}
			int pos = text.IndexOf(swtch);
			//  If they're joined together, this could be also part of some other switch
			if (pos > 0 && !String.IsNullOrWhiteSpace(text.Substring(pos - 1, 1)))
			{
				return false;
			}

			//  The switch must be followed by the separator
			if (text.Substring(pos + swtch.Length).StartsWith(separator, StringComparison.Ordinal))
			{
				return true;
			}
			return false;
		}
		//  Similar to RemoveSwitchFromText, this method returns the value of the switch, 
		//  switch and follwed by = and then the value.
		protected string GetSwitchValue( string text, string swtch, string separator = "=" )
		{
			if (!text.Contains(swtch))
			{
				return null;
			}
			int startpos = text.IndexOf(swtch);
			//  If they're joined together, this could be also part of some other switch
			if (startpos > 0 && !String.IsNullOrWhiteSpace(text.Substring(startpos - 1, 1)))
			{
				return null;
			}

			if (!text.Substring(startpos + swtch.Length).StartsWith(separator, StringComparison.Ordinal))
			{
				return null;
			}        
            // For "-x=abc -y" the result is "abc", without the space that ends it. "-x=\"a b\""
            // gives the value with both quotes. A value running to the end of the text gives the
            // rest of it, e.g. "abc".
            startpos += swtch.Length + separator.Length;
			//  A separator that ends the text gives no value
			if (startpos >= text.Length)
			{
				return null;
			}

			//  Find the next space.. or an enclosing quote
			int endpos = -1;
			if (text[startpos] == '\"')
			{
				endpos = text.IndexOf('\"', startpos + 1);
			}
			else
			{
				// The search starts one past the value's first character, so a value is at least
				// one character long.
				endpos = text.IndexOfAny(new char[] { ' ', '\0' }, startpos + 1);
			}
			if (endpos == -1)
			{
				return text.Substring(startpos);
			}
			return text.Substring(startpos,endpos-startpos+(text[endpos]=='\"'?1:0));
		}

		protected void FixupPlatform()
		{
			//  Changes the |win32 of configuration Label and ConfigurationType to the fixed up platform
			//  Changes Configuration name to the first part of the Label
			//  Replaces the Configuration and Platform elements to match the new Label and platform

			string[] labelBits = FixedupName.Split( new char[] {'|'} );
			// The assert only fires in debug builds. FixedupName must have exactly one '|'.
			System.Diagnostics.Debug.Assert( labelBits.Length == 2 );
			string newConfigName = labelBits[0];
			string newPlatformName = labelBits[1];

			//  Should be handled for each of the supported platform types, so there's a Label and a Configuration element first
			//  xpath: /ms:Project/ItemGroup[@Label="ProjectConfigurations"]/ProjectConfiguration[@Include="${gotName}"]
			var itemGroups = _xmlFile.GetNodes( "/ms:Project/ms:ItemGroup" );
			foreach( XmlNode ig in itemGroups )
			{
				var atts = ig.Attributes;
				if( atts!=null )
				{
					for( int i=0; i<atts.Count; i++ )
					{
						if( atts[i].Name == "Label" &&
							atts[i].Value =="ProjectConfigurations" )
						{
							//  Convert any node that has the right name
							var children = ig.ChildNodes;
							foreach( XmlNode pc in children )
							{
								if( pc.Name == "ProjectConfiguration" )
								{
									var pcatts = pc.Attributes;
									for( int j=0; j<pcatts.Count; j++ )
									{
										if( pcatts[j].Name == "Include" &&
											pcatts[j].Value == Name)
										{
											pcatts[j].Value = newConfigName + "|" + newPlatformName;
											CreateAndAddNewElement( pc, "Configuration", newConfigName, false );
											CreateAndAddNewElement( pc, "Platform", newPlatformName, false );
											break;
										}
									}
								}
							}
							//  No need to look at other ItemGroups
							break;
						}
					}
				}
			}

			//  Don't think there's anything else to be done - MSBuild handle platform specifics for us
		}

		//  Having dumped all the 'default' values into all the platforms and build types,
		//  replace the conditionals with this configuration's name.
		protected void FixupAllConditionalNodes()
		{
			//  Do a destructive search through the XML looking for Condition attributes (Item and PropertyGroups) 
			//  and replace their conditionals with this config - this means that they can have individual fixups
			//  afterwards
			
			string text = "'$(Configuration)|$(Platform)'=='"+FixedupName+"'";
			XmlNode rootNode = _xmlFile.GetNode("/ms:Project");
			if( rootNode != null )
			{
				RecurseConditionalChange( rootNode, text );
			}
		}

		protected void RecurseConditionalChange( XmlNode node, string newConditional )
		{
			XmlAttributeCollection atts = node.Attributes;
			if( atts == null )
			{
				// Non-element nodes have no attributes, which ends the recursion.
				return;
			}
			for( int i=0; i<atts.Count; i++ )
			{
				// Only Conditions equal to the old text are rewritten. Other configurations and
				// differently written conditions stay as they are.
				if( atts[i].Name == "Condition" && atts[i].Value == _conditionalText )
				{
					atts[i].Value = newConditional;
					break;
				}
			}
			var children = node.ChildNodes;
			foreach( XmlNode child in children )
			{
				RecurseConditionalChange( child, newConditional );
			}
		}

		protected XmlNode GetTopPropertyGroupForConfig()
		{
			//  Return the PropertyGroup with Label="Configuration" for this Config
			var pGroups = _xmlFile.GetNodes( "/ms:Project/ms:PropertyGroup" );
			foreach( XmlNode pgNode in pGroups )
			{
				var atts = pgNode.Attributes;
				if( atts!=null )
				{
					bool isRightConditional = false;
					bool isNotLabel = false;
					for( int i=0; i<atts.Count; ++i )
					{
						if( atts[i].Name == "Condition" &&
							atts[i].Value == _conditionalText )
						{
							isRightConditional = true;
						}
						if( atts[i].Name == "Label" &&
							atts[i].Value == "Configuration" )
						{
							//  The configuration's PropertyGroup
							isNotLabel = true;
						}
					}
					// The group needs both this configuration's Condition and
					// Label="Configuration".
					if( isRightConditional && isNotLabel )
					{
						return pgNode;
					}
				}
			}
			return null;
		}

		protected XmlNode GetClAdditionalOptions()
		{
			if (_clCompile == null)
			{
				return null;
			}
			return _xmlFile.GetNamedChild(_clCompile, "AdditionalOptions");
		}
		protected XmlNode GetLinkAdditionalOptions()
		{
			if (_link == null)
			{
				return null;
			}
			return _xmlFile.GetNamedChild(_link, "AdditionalOptions");
		}
		protected XmlNode GetLibAdditionalOptions()
		{
			if (_lib == null)
			{
				return null;
			}
			return _xmlFile.GetNamedChild(_lib, "AdditionalOptions");
		}

		private string CleanUpPath(string path)
		{
			// For example, " ./$(ProjectDir)/out/x " becomes "out\x". The doubled-backslash
			// replace is one pass, so four backslashes become two.
			path = path.Trim();
			path = path.Replace('/', '\\');
			if (path.StartsWith(".\\"))
			{
				path = path.Substring(2);
			}
			if (path.StartsWith("$(ProjectDir)"))
			{
				// 13 is the length of "$(ProjectDir)". The loop then strips any backslashes left
				// after it.
				path = path.Substring(13);
				while (path.StartsWith("\\"))
				{
					path = path.Substring(1);
				}
			}
			path = path.Replace("\\\\", "\\");
			return path;
		}

		protected XmlElement CreateAndAddNewElement( XmlNode parent, string name, string text, bool makeConditional )
		{
			XmlElement newElem = _xmlFile.CreateElement( name, text, "ms" );
			if( makeConditional )
			{
				// New conditioned elements carry the old Condition, so FixupAllConditionalNodes
				// later renames them along with the rest.
				newElem.SetAttribute( "Condition", _conditionalText );
			}
			var children = parent.ChildNodes;
			// Conditioned elements are appended next to existing ones. Unconditioned ones replace
			// the first child with the same name.
			if( !makeConditional )
			{
				//  Remove any existing node with the same name
				foreach( XmlNode node in children )
				{
					if( node.Name == name )
					{
						parent.RemoveChild( node );
						break;
					}
				}
			}
			parent.AppendChild( newElem );

			return newElem;
		}

		protected void RemoveElement( XmlNode parent, string name )
		{
			if( parent != null )
			{
				XmlNode child = _xmlFile.GetNamedChild( parent, name );
				if ( child != null )
				{
					parent.RemoveChild( child );
				}
			}
		}
		protected void RemoveConditionedElement( XmlNode parent, string name )
		{
			if( parent != null )
			{
				foreach( XmlNode child in parent.ChildNodes.Cast<XmlNode>().Where( c => c.Name == name ) )
				{
					var childAtts = child.Attributes;
					if( childAtts != null )
					{
						for( int i=0; i<childAtts.Count; ++i )
						{
							if ( childAtts[i].Name == "Condition" &&
								 childAtts[i].Value == _conditionalText )
							{
								parent.RemoveChild( child );
								return;
							}
						}
					}
				}
			}
		}
		protected void RemoveElement( XmlNode node )
		{
			if( node != null )
			{
				node.ParentNode.RemoveChild(node);
			}
		}

		virtual protected void FixupPreprocessor( XmlNode prepro, bool makeConditional )
		{
		}

		virtual protected void FixupAdditionalIncludeDirectories( XmlNode addincdirs )
		{
			string text = RevertVsMangledChars(addincdirs.InnerText.Trim());
			if (text == "%(AdditionalIncludeDirectories)")
			{
				addincdirs.ParentNode.RemoveChild(addincdirs);
			}
			else
			{
				addincdirs.InnerText = text.Replace(";;;", ";");
			}
		}

		protected void FixupCompileAs(XmlNode compileas)
		{
			//  Remove non-C++ options
			string text = compileas.InnerText;
			// Only the exact value "Default" is removed.
			if (text == "Default")
			{
				compileas.ParentNode.RemoveChild(compileas);
			}
		}

		protected string FormatAddOpts( string text )
		{
			//  Some cleanups first, that CMake didn't get right
			text = text.Trim();
			if (string.IsNullOrEmpty(text))
			{
				return "";
			}

			//  Revert mangled %3B and stuff
			text = RevertVsMangledChars(text);

			//  This is frankly a convenient hack - it means that I don't need to think about whether 
			//  the string has a leading space or anything, as it gets rid of all double spaces, all
			//  tabs and removes the CR+LF that are basically always in there
			text = text.Replace("\r\n", " ").Replace("\t", " ").Replace("  ", " "); 
			return text.Trim();
		}
		protected string RemoveWin32AddOpts( string text )
		{
			if( string.IsNullOrEmpty(text) )
			{
				return text;
			}

			// Without a '/' the text is returned unchanged, spacing included.
			if (text.IndexOf('/') == -1)
			{
				return text;
			}
			// Splitting on single spaces and skipping empty pieces absorbs any double spaces
			// FormatAddOpts leaves behind.
			var switches = text.Split( new char[] {' '} );
			text = "";
			foreach( var piece in switches )
			{
				// Any token starting with '/' is dropped, including paths that start with '/'.
				// "/Zi -g /W3 %(AdditionalOptions)" becomes "-g %(AdditionalOptions)". Tokens that
				// only contain a '/' later on are kept.
				if( !string.IsNullOrEmpty(piece) && piece[0]!='/' )
				{
				    text += string.IsNullOrEmpty(text)?piece:(" "+piece);
				}
			}
			return text;
		}

		//  Returns the top PropertyGroup without a configured Label, so the one with Globals and PropertyDefinitions
		protected XmlNode GetTopGeneralPropertyGroup()
		{
			XmlElement newPG = null;
			var propGroups = _xmlFile.GetNodes("/ms:Project/ms:PropertyGroup");
			if (propGroups != null)
			{
				//  First, search for one without any attributes
				foreach (XmlNode node in propGroups)
				{
					var attributes = node.Attributes;
					if (attributes == null || attributes.Count == 0)
					{
						newPG = (XmlElement)node;
						break;
					}
				}
			}
			if( newPG == null )
			{
				//  Second, if the first PropertyGroup is Label=Globals, insert a new one after it
				if( propGroups.Count > 0 )
				{
					var atts = propGroups[0].Attributes;
					// Only the first attribute of the first PropertyGroup is checked. The inserted
					// group is empty and unconditioned. If neither case applies, null is returned.
					if( atts.Count > 0 && atts[0].Name == "Label" && atts[0].Value == "Globals" )
					{
						var project = _xmlFile.GetNode("/ms:Project");
						//  So now insert one after the other
						var newGroup = _xmlFile.CreateElement("PropertyGroup", "", "ms");
						project.InsertAfter(newGroup, propGroups[0]);
						newPG = newGroup;
					}
				}
			}
			return newPG;
		}

		//  Return a list of any missing header files, because MSBuild will request they're there
		public string[] GetMissingIncludedHeaders()
		{
			List<string> headerNames = new List<string>();
			// This clears _cbItems, so calling it before FixupConfiguration means FixupItems never
			// sees the CustomBuild items.
			_cbItems.Clear();
			var nodes = _xmlFile.GetNodes("/ms:Project/ms:ItemGroup/ms:ClInclude");
			foreach( XmlNode node in nodes )
			{
				var atts = node.Attributes;
				for( int i=0; i<atts.Count; i++ )
				{
					if( atts[i].Name == "Include" )
					{
						string name = atts[i].Value;
						// Includes are resolved against the project file's folder. An absolute
						// Include is checked as is.
						string fullpath = Path.Combine( Path.GetDirectoryName(_xmlFile.FileName), name.Replace('\\', Path.DirectorySeparatorChar) );
						if( !File.Exists(fullpath) )
						{
							//  Output is just the name, not the path, although the name may be relative..
							headerNames.Add(name);
						}
					}
				}
			}
			return headerNames.ToArray();
		}

		protected string ConvertSwitchToProperty( string text, string swtch, string prop, string val, bool makeConditional, System.Xml.XmlNode node )
		{
			// The property is added next to node, and the switch is cut only when its first
			// occurrence stands alone.
			if( TextContainSwitch( text, swtch ) )
			{
				CreateAndAddNewElement( node.ParentNode, prop, val, makeConditional );
				text = RemoveSwitchFromText( text, swtch );
			}
			return text;
		}
		protected void CreateNewProperty( string prop, string val, bool makeConditional, System.Xml.XmlNode node )
		{
			CreateAndAddNewElement( node.ParentNode, prop, val, makeConditional );
		}

		/// <summary>
		/// This becomes the text after the '|' in FixedupName.
		/// </summary>
		abstract protected string PlatformName { get; }

		//  PropertyGroup nodes that contain specific properties 
		protected ArrayList _condProps = new ArrayList();
		protected ArrayList _clItems = new ArrayList();
		protected ArrayList _noneItems = new ArrayList();
		protected ArrayList _cbItems = new ArrayList();
		protected string _conditionalText;
		protected XmlFile _xmlFile;
		protected XmlNode _clCompile;
		protected XmlNode _link;
		protected XmlNode _lib;
		protected XmlNode _postbuild;
	}
}
