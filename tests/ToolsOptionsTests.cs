/*
 * Exercises the options pages against a private registry. The static constructor moves Mono's
 * registry stores into a temporary folder. Each test instance deletes the pages' software tree in
 * both hives. Tests then seed LocalMachine values, open pages through Open, change controls found
 * by name, call OnOK and read back the CurrentUser values. Reopening a page after OK checks that
 * saved user values win over the machine defaults. The directory-check test answers a modal dialog
 * from a timer that polls for it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using ToolsOptions;

// Drives the Tools>Options pages as the IDE does: create the page, OnAfterCreated, show it in a
// form, change its controls, OnOK; then reads what it wrote to the registry.
public class ToolsOptionsTests : IDisposable
{
    /// <summary>
    /// Root of every key the helpers touch; callers append a sub-path starting with a backslash, or
    /// an empty string for the root itself.
    /// </summary>
    const string Vsi = @"SOFTWARE\PriveTra\ProDG VSI.NET";
    /// <summary>
    /// Static field initializers run before the static constructor body, so this folder exists by
    /// the time the registry is redirected to it.
    /// </summary>
    static readonly string RegDir = ProcessRunner.NewTempDir();
    /// <summary>
    /// Form hosting the page from the latest Open, kept so the next Open or Dispose can tear it
    /// down.
    /// </summary>
    Form form;

    static ToolsOptionsTests()
    {
        // Mono keeps HKLM under MONO_REGISTRY_PATH and HKCU under $HOME/.mono/registry and reads
        // both paths once: point both at a temp folder before this process first uses the registry.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegDir);
        // HKCU is not moved by the environment variable, so the private static store fields of
        // Mono's KeyHandler are overwritten by reflection. The null-conditional calls make this do
        // nothing on a runtime without that type or those fields.
        Type store = typeof(Registry).Assembly.GetType("Microsoft.Win32.KeyHandler");
        foreach (string field in new[] { "machine_store", "user_store" })
            store?.GetField(field, BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, RegDir);
    }

    /// <summary>
    /// xUnit builds a new instance for every test, so each test starts with no tree in either hive.
    /// The false argument keeps the delete from throwing when the tree is already gone.
    /// </summary>
    public ToolsOptionsTests()
    {
        Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\PriveTra", false);
        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\PriveTra", false);
    }

    /// <summary>
    /// Null when the test opened no page.
    /// </summary>
    public void Dispose() => form?.Dispose();

    /// <summary>
    /// OnAfterCreated gets null here, so the page runs with no host object. The page is placed in a
    /// shown form, and pending messages are pumped before the test inspects any control state.
    /// </summary>
    T Open<T>() where T : UserControl, EnvDTE.IDTToolsOptionsPage, new()
    {
        // Disposing the previous form first keeps one page alive at a time. A page returned by an
        // earlier Open must not be used after the next one.
        form?.Dispose();
        var page = new T();
        page.OnAfterCreated(null);
        form = new Form();
        form.Controls.Add(page);
        form.Show();
        Application.DoEvents();
        return page;
    }

    /// <summary>
    /// Searches the whole control tree by Name and demands exactly one match. Single throws on zero
    /// or several matches, so a renamed or duplicated control fails the test instead of returning
    /// the wrong control.
    /// </summary>
    static T Ctl<T>(Control page, string name) where T : Control => (T)page.Controls.Find(name, true).Single();
    static CheckBox Box(Control page, string name) => Ctl<CheckBox>(page, name);
    /// <summary>
    /// CreateSubKey also creates missing parent keys, so any depth of key can be seeded directly.
    /// </summary>
    static void Machine(string key, string name, object value) => Registry.LocalMachine.CreateSubKey(Vsi + key).SetValue(name, value);
    /// <summary>
    /// Null when either the key or the value is missing; tests use that to assert nothing was
    /// stored.
    /// </summary>
    static object User(string key, string name) => Registry.CurrentUser.OpenSubKey(Vsi + key)?.GetValue(name);

    [Fact]
    public void GeneralAndMakeSettingsPagesShowMachineValuesAndOkWritesTheUserKey()
    {
        // Machine values act as defaults: a DWORD 1 shows as a checked box, and a string selects
        // the combo item with that text.
        Machine("", "TTY Output Window", 1);
        Machine("", "VerboseBuild", 2);
        Machine("", "Distrib Pref", "IncrediBuild");

        var general = Open<GeneralPage>();
        Assert.True(Box(general, "cbTtyOutputWin").Checked);
        // cbRebuildTBar starts enabled. Once it has been saved as checked, the reopened page shows
        // it checked but disabled.
        Assert.True(Box(general, "cbRebuildTBar").Enabled);
        Box(general, "cbTtyOutputWin").Checked = false;
        Box(general, "cbRebuildTBar").Checked = true;
        general.OnOK();
        // An unchecked box is written as 0, not deleted.
        Assert.Equal(0, User("", "TTY Output Window"));
        Assert.Equal(1, User("", "RebuildToolBar"));
        general = Open<GeneralPage>();
        Assert.False(Box(general, "cbTtyOutputWin").Checked);
        Assert.True(Box(general, "cbRebuildTBar").Checked);
        Assert.False(Box(general, "cbRebuildTBar").Enabled);

        var make = Open<MakeSettingsPage>();
        Assert.True(Box(make, "cbMoreVerbose").Checked);
        Assert.Equal("IncrediBuild", Ctl<ComboBox>(make, "cbxDistrib").SelectedItem);
        Box(make, "cbMoreVerbose").Checked = false;
        Box(make, "cbCacheHits").Checked = true;
        Box(make, "cbAssembler").Checked = true;
        // The combo choice is stored as the item's text, not as its index.
        Ctl<ComboBox>(make, "cbxDistrib").SelectedIndex = 0;
        Ctl<TextBox>(make, "tbProfileXmlPath").Text = @"C:\sdk\profile.xml";
        make.OnOK();
        // VerboseBuild is one value behind two boxes. The machine's 2 checked cbMoreVerbose;
        // clearing only that box saves 1.
        Assert.Equal(1, User("", "VerboseBuild"));
        Assert.Equal(1, User("", "DbsCacheHits"));
        Assert.Equal(1, User("", "AssemblerOutput"));
        Assert.Equal("SN-DBS", User("", "Distrib Pref"));
        Assert.Equal(@"C:\sdk\profile.xml", User("", "XgeProfilePath"));
    }

    [Fact]
    public void MakeSettingsSubOptionsFollowTheirMainBoxAndTheDefaultProfileIsNotStored()
    {
        // The page builds its default profile path from this variable. The finally clears it again
        // so later tests in this process see it unset.
        Environment.SetEnvironmentVariable("BELRAVEL_ROOT_DIR", @"C:\sdk");
        try
        {
            var make = Open<MakeSettingsPage>();
            // With no stored values, each sub-option stays disabled until its main box is checked.
            Assert.False(Box(make, "cbMoreVerbose").Enabled);
            Assert.False(Box(make, "cbCacheHitsExtra").Enabled);
            Box(make, "cbVerbose").Checked = true;
            Assert.True(Box(make, "cbMoreVerbose").Enabled);
            // The default profile is the variable's value followed by a fixed relative path.
            Assert.Equal(@"C:\sdk\Common\VSI\incredibuild.xml", Ctl<TextBox>(make, "tbProfileXmlPath").Text);
            make.OnOK();
            Assert.Equal(1, User("", "VerboseBuild"));
            // The default path shown in the box is not written at OK.
            Assert.Null(User("", "XgeProfilePath"));
            // Saving a custom path and then restoring the default text shows that OK deletes a
            // stored value equal to the default, not merely skips writing it.
            Ctl<TextBox>(make, "tbProfileXmlPath").Text = @"C:\sdk\my.xml";
            make.OnOK();
            Ctl<TextBox>(make, "tbProfileXmlPath").Text = @"C:\sdk\Common\VSI\incredibuild.xml";
            make.OnOK();
            Assert.Null(User("", "XgeProfilePath"));
        }
        finally { Environment.SetEnvironmentVariable("BELRAVEL_ROOT_DIR", null); }
    }

    [Fact]
    public void EachConsolePageKeepsItsOwnDebuggerSettings()
    {
        // Only the first console key is seeded, so the other pages start from empty keys.
        Machine(@"\Target Info\PlayStation2", "Use V2 Debugger", 1);

        var ps2 = Open<ConfigurePS2Page>();
        Assert.True(Box(ps2, "cbUseV2").Checked);
        // cbDisableBps is enabled only while cbUseV2 is checked, as the second page shows once its
        // cbUseV2 is ticked.
        Assert.True(Box(ps2, "cbDisableBps").Enabled);
        Box(ps2, "cbDisableBps").Checked = true;
        ps2.OnOK();

        var psp = Open<ConfigurePSPPage>();
        Assert.False(Box(psp, "cbUseV2").Checked);
        Assert.False(Box(psp, "cbDisableBps").Enabled);
        Box(psp, "cbUseV2").Checked = true;
        Assert.True(Box(psp, "cbDisableBps").Enabled);
        psp.OnOK();

        var ps3 = Open<ConfigurePS3Page>();
        Assert.False(Box(ps3, "cbDisableBps").Checked);
        Box(ps3, "cbDisableBps").Checked = true;
        ps3.OnOK();

        // Each page writes both values under its own Target Info subkey. Values the user never
        // changed are written too: the machine's Use V2 Debugger is copied, and an unchecked box
        // is stored as 0.
        Assert.Equal(1, User(@"\Target Info\PlayStation2", "Use V2 Debugger"));
        Assert.Equal(1, User(@"\Target Info\PlayStation2", "Disable V2 Debugger BPs"));
        Assert.Equal(1, User(@"\Target Info\PSP", "Use V2 Debugger"));
        Assert.Equal(0, User(@"\Target Info\PSP", "Disable V2 Debugger BPs"));
        Assert.Equal(1, User(@"\Target Info\PS3", "Disable V2 Debugger BPs"));
        // Reopened pages read back their own user values, not those of another console page.
        Assert.True(Box(Open<ConfigurePSPPage>(), "cbUseV2").Checked);
        Assert.True(Box(Open<ConfigurePS3Page>(), "cbDisableBps").Checked);
    }

    static void NewEntry(Control page, string text)
    {
        // btNew inserts the new row at index 0, as the order d, c, a, b below shows, so Items[0]
        // is the row just added.
        Ctl<Button>(page, "btNew").PerformClick();
        Ctl<ListView>(page, "lvDirList").Items[0].Text = text;   // what the in-place edit types
    }

    /// <summary>
    /// Texts of the list for the currently selected target and list kind, in display order.
    /// </summary>
    static string[] Shown(Control page) =>
        Ctl<ListView>(page, "lvDirList").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();

    [Fact]
    public void DirectoriesPageAddsMovesAndRemovesEntriesPerTargetAndOkWritesThem()
    {
        // Marking one family supported makes the target combo list its three toolchains. The first
        // and third targets get different include lists, so switching between them can be checked.
        Machine(@"\Supported", "PS3", 1);
        Machine(@"\Target Info\PlayStation3 SNC\Directories", "Include Dirs", "a;b");
        Machine(@"\Target Info\PlayStation3 SPU\Directories", "Include Dirs", "spu");
        Machine(@"\Target Info\PlayStation3 SNC", "Standard Libs", "libc.a");

        var page = Open<DirectoriesPage>();
        var target = Ctl<ComboBox>(page, "cmTarget");
        Assert.Equal(new[] { "PS3 SNC", "PS3 GCC", "PS3 SPU" }, target.Items.Cast<string>().ToArray());
        Assert.Equal(new[] { "a", "b" }, Shown(page));
        NewEntry(page, "c");
        NewEntry(page, "d");
        // Each new row goes to the top: adding c then d gives d, c, a, b.
        Assert.Equal(new[] { "d", "c", "a", "b" }, Shown(page));
        // Here btDown swaps the first two rows, giving c, d, a, b.
        Ctl<Button>(page, "btDown").PerformClick();
        Assert.Equal(new[] { "c", "d", "a", "b" }, Shown(page));
        var list = Ctl<ListView>(page, "lvDirList");
        // btRemove acts on the focused item: focusing index 2 removes a.
        list.Items[2].Focused = true;
        Ctl<Button>(page, "btRemove").PerformClick();
        Assert.Equal(new[] { "c", "d", "b" }, Shown(page));

        // The third target shows its own list. The first target's edits are kept in memory until
        // OK.
        target.SelectedIndex = 2;
        Assert.Equal(new[] { "spu" }, Shown(page));
        target.SelectedIndex = 0;
        // Index 2 of cmShowFor shows the standard-libraries value. That value lives on the target
        // key itself, not under its Directories subkey.
        Ctl<ComboBox>(page, "cmShowFor").SelectedIndex = 2;
        Assert.Equal(new[] { "libc.a" }, Shown(page));
        NewEntry(page, "libm.a");
        page.OnOK();

        // OK writes every target's lists joined with semicolons, in the edited order. The library
        // added through btNew went to the front.
        Assert.Equal("c;d;b", User(@"\Target Info\PlayStation3 SNC\Directories", "Include Dirs"));
        Assert.Equal("libm.a;libc.a", User(@"\Target Info\PlayStation3 SNC", "Standard Libs"));
        Assert.Equal("spu", User(@"\Target Info\PlayStation3 SPU\Directories", "Include Dirs"));
        // A family not marked supported gets no user key at all.
        Assert.Null(Registry.CurrentUser.OpenSubKey(Vsi + @"\Target Info\PSP"));
        Assert.Equal(new[] { "c", "d", "b" }, Shown(Open<DirectoriesPage>()));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void CheckOffersToRemoveMissingDirectoriesAndRemovesThemOnlyOnYes(bool yes)
    {
        // This folder exists, so only the other two entries can be reported as missing.
        string dir = ProcessRunner.NewTempDir();
        Environment.SetEnvironmentVariable("TOOLSOPTIONS_TEST_DIR", dir);
        Machine(@"\Supported", "PSP", 1);
        // The three entries are an existing folder reached through a variable, a folder that does
        // not exist, and a path under an unknown variable, which expands to empty and leaves /x.
        Machine(@"\Target Info\PSP\Directories", "Include Dirs", "$(TOOLSOPTIONS_TEST_DIR);" + dir + "/gone;$(NO_SUCH_VAR)/x");
        var page = Open<DirectoriesPage>();
        string[] asked = null;

        // btCheck shows RemoveDirsDlg modally, so PerformClick blocks. This Windows Forms timer
        // ticks inside that modal loop, finds the dialog, records its list and presses the chosen
        // button.
        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            var dlg = Application.OpenForms.OfType<RemoveDirsDlg>().FirstOrDefault();
            if (dlg == null) return;
            // Stopped before answering so no further tick runs against the closing dialog.
            timer.Stop();
            asked = Ctl<ListBox>(dlg, "lbDirs").Items.Cast<string>().ToArray();
            Ctl<Button>(dlg, yes ? "btYes" : "btNo").PerformClick();
        };
        timer.Start();
        Ctl<Button>(page, "btCheck").PerformClick();
        timer.Dispose();

        // The dialog lists expanded paths, while the page keeps entries as typed.
        Assert.Equal(new[] { dir + "/gone", "/x" }, asked);
        // Yes removes both missing entries; No leaves all three unchanged.
        Assert.Equal(yes ? new[] { "$(TOOLSOPTIONS_TEST_DIR)" } : new[] { "$(TOOLSOPTIONS_TEST_DIR)", dir + "/gone", "$(NO_SUCH_VAR)/x" }, Shown(page));
    }
}
