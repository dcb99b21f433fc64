/*
 * Tests LiveUpdateCom and the tray form against a local LiveUpdateService that answers
 * IsLicenseValid with false. The service listens on the port of the URL in the test config. xUnit
 * builds a fresh instance for each test. The constructor starts the service and seeds a demo
 * licence value. Dispose stops the service and deletes the registry trees the tests write under
 * CurrentUser and LocalMachine. Results are read back from what LiveUpdateCom leaves behind:
 * LastErrorMessage, and the query file and log in the user's application data folder.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using LiveUpdateComLib;
using Microsoft.Win32;
using MivaFen;
using Stubs;
using SysTrayLiveUpdate;
using TallaFen;
using Xunit;

// The tests share the registry keys and the stand-in's port, so none run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// LiveUpdateCom, and the tray program that uses it, against the stand-in service, started on the
/// port that the tests' config names.
/// The stand-in refuses every licence.
/// </summary>
public class LiveUpdateComTests : IDisposable
{
    private const string UserKey = @"Software\Pelbenor Micro\LiveUpdate";
    private const string VersionKey = @"SOFTWARE\Pelbenor Micro\Pelbenor32\Versjon";
    /// <summary>
    /// Computed once, when the class is first used. Computing it also copies the URL into
    /// LiveUpdateComLib's settings, so the setting is in place before any test builds a
    /// LiveUpdateCom.
    /// </summary>
    private static readonly Uri ServiceUrl = p_ConfiguredServiceUrl();
    private LiveUpdateService m_service;

    private static Uri p_ConfiguredServiceUrl()
    {
        const string name = "LiveUpdateComLib_Liveupdate_Service1";
        ClientSettingsSection section = (ClientSettingsSection)ConfigurationManager.GetSection("applicationSettings/LiveUpdateComLib.Properties.Settings");
        string url = section.Settings.Get(name).Value.ValueXml.InnerText;
        // Mono's settings provider reads the entry assembly's config, and a test AppDomain has no
        // entry assembly, so the configured URL is handed to LiveUpdateComLib's settings here.
        SettingsBase settings = (SettingsBase)typeof(LiveUpdateCom).Assembly.GetType("LiveUpdateComLib.Properties.Settings").GetProperty("Default").GetValue(null);
        // The indexer changes the value in memory only; nothing is saved back to a config file.
        settings[name] = url;
        return new Uri(url);
    }

    public LiveUpdateComTests()
    {
        // Only the port is taken from the URL. The service listens on localhost under
        // /liveupdate/, so requests reach it only if the configured path lies under that prefix.
        m_service = new LiveUpdateService(ServiceUrl.Port);
        m_service.Start();
        // DemoLic is the key GetLocalLicenseKey falls back on; RegistryReads expects DEMO-1 from
        // it before Lic1 is set.
        Registry.CurrentUser.CreateSubKey(UserKey).SetValue("DemoLic", "DEMO-1");
    }

    public void Dispose()
    {
        m_service.Stop();
        // With false, a tree that was never created does not throw, so tests that never touch
        // LocalMachine still dispose without error.
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Pelbenor Micro", false);
        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Pelbenor Micro", false);
    }

    private static string AppDataFile(string name)
    {
        // The same path that LiveUpdateCom writes to.
        return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + name;
    }

    [Fact]
    public void UpdateCallsThrowWhenTheServiceRefusesTheLicence()
    {
        LiveUpdateCom com = new LiveUpdateCom();
        // IsLicenseValid answers false, so each update call is expected to throw
        // InvalidLicenseException instead of returning a value.
        Assert.Throws<InvalidLicenseException>(() => com.GetLastVersionString());
        Assert.Throws<InvalidLicenseException>(() => com.ExistNewVersion());
        Assert.Throws<InvalidLicenseException>(() => com.RequestUpdate(""));
        Assert.Throws<InvalidLicenseException>(() => new GarriLin().GetModulesFromLicense());
    }

    [Fact]
    public void GetNewLicenceSendsTheKeyAndModuleVersionsAndReportsAnUnreachableService()
    {
        // This module version is expected to show up in the query that GetNewLicence writes out.
        Registry.LocalMachine.CreateSubKey(VersionKey).SetValue("M7", "5.2.1");
        LiveUpdateCom com = new LiveUpdateCom();
        com.SetLocalLicenseKey("KEY-7");

        // With the service up, GetNewLicenc answers an empty result, so the call returns an empty
        // string and leaves LastErrorMessage empty.
        Assert.Equal("", com.GetNewLicence());
        Assert.Equal("", com.LastErrorMessage);
        XmlDocument query = new XmlDocument();
        // The saved query is parsed to check that it carries the key set above and M7's version.
        query.LoadXml(File.ReadAllText(AppDataFile("lu_lastquery.xml")));
        Assert.Equal("KEY-7", query.SelectSingleNode("/LiveUpdate/LICENSEKEY").InnerText);
        Assert.Equal("5.2.1", query.SelectSingleNode("/LiveUpdate/VERSION[VERSIONNAME='M7']/VERSIONVALUE").InnerText);

        // With the listener closed the next request cannot connect. GetNewLicence is expected to
        // catch that, still return an empty string, and describe the failure in LastErrorMessage.
        m_service.Stop();
        Assert.Equal("", com.GetNewLicence());
        Assert.StartsWith("Error in GetNewLicence:", com.LastErrorMessage);
    }

    [Fact]
    public void RegistryReads()
    {
        RegistryKey user = Registry.CurrentUser.CreateSubKey(UserKey);
        RegistryKey versions = Registry.LocalMachine.CreateSubKey(VersionKey);
        versions.SetValue("M1", "5.1.2");
        // A module with an empty version is expected to be left out, so M1 is the only key.
        versions.SetValue("M2", "");
        user.SetValue("systemVersion", "5.1.0");
        user.SetValue("UserIsPelbenorAdministrator", "True");
        LiveUpdateCom com = new LiveUpdateCom();

        Assert.Equal(new[] { "M1" }, com.GetModuleVersions().Keys.ToArray());
        Assert.Equal("5.1.2", com.GetModuleVersions()["M1"]);
        Assert.Equal("5.1.0", com.SystemVersion);
        // "True" gives false and "true" gives true, so the admin check compares case-sensitively.
        Assert.False(com.UserIsAdmin);
        user.SetValue("UserIsPelbenorAdministrator", "true");
        Assert.True(com.UserIsAdmin);

        Assert.Equal("DEMO-1", com.GetLocalLicenseKey());
        // Once Lic1 exists it is chosen over DemoLic.
        user.SetValue("Lic1", "LIC-1");
        Assert.Equal("LIC-1", com.GetLocalLicenseKey());
    }

    [Fact]
    public void AdminShouldUpdateIsFalseAndLoggedBehindARefusedLicence()
    {
        // A system version is set so AdminShouldUpdate has a version to compare; behind the
        // refused licence it still answers false.
        Registry.CurrentUser.CreateSubKey(UserKey).SetValue("systemVersion", "1.0.0");
        LiveUpdateCom com = new LiveUpdateCom();

        Assert.False(com.AdminShouldUpdate);
        Assert.StartsWith("Error in AdminShouldUpdate:", com.LastErrorMessage);
        // The same message is expected as the last line of LUComLog.txt.
        Assert.Equal(com.LastErrorMessage, File.ReadAllLines(AppDataFile("LUComLog.txt")).Last());
    }

    [Fact]
    public void TrayCheckThatThrowsFreesTheUpdaterAndRestartsTheTimers()
    {
        // frmSystray runs these handlers from its check timer, its "Se etter nye oppdateringer"
        // menu item and its closing. Needs a display.
        frmSystray tray = new frmSystray();
        // The handlers are private, so reflection invokes them with a null sender and null event
        // args.
        Action<string> call = handler => typeof(frmSystray).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tray, new object[] { null, null });
        Func<string, object> field = name => typeof(frmSystray).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tray);
        foreach (string handler in new[] { "timerLiveUpdate_Tick", "seEtterNyeOppdateringerToolStripMenuItem_Click" })
        {
            call(handler);
            // Even though the check throws, the handler must clear m_isBusyChecking and leave
            // timerLiveUpdate running.
            Assert.False((bool)field("m_isBusyChecking"));
            Assert.True(((Timer)field("timerLiveUpdate")).Enabled);
        }
        Assert.True(((Timer)field("timerSystemVersion")).Enabled);
        // The closing handler is run before Dispose so its cleanup is exercised too.
        call("frmSystray_FormClosing");
        tray.Dispose();
    }
}
