/*
 * Wraps a single LiveUpdateCom instance, passing most of its queries and properties straight
 * through and adding two version summaries built from the license and the installed module
 * versions. RunLiveUpdate keeps at most one frmLiveUpdate open at a time. Closing that form clears
 * the reference and raises Shutdown. GetSetupFileList and RequestSetupWithMissingFiles both send
 * the highest installed module version, as a string, to the com object.
 * RequestSetupWithMissingFiles gives the same com instance to a new SetupDownloader and subscribes
 * it to ResponseReady before sending the request, so the downloader handles the reply.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using TallaFen;
using LiveUpdateComLib;

namespace MivaFen
{
    public class GarriLin
    {
        public delegate void ShutdownEventHandler();
        public event ShutdownEventHandler Shutdown;
        /// <summary>
        /// Shared by every query in this class and by each SetupDownloader created in
        /// RequestSetupWithMissingFiles.
        /// </summary>
        private LiveUpdateCom com = new LiveUpdateCom();

        /// <summary>
        /// Null while no form is open, which is how RunLiveUpdate knows whether to create one.
        /// </summary>
        private frmLiveUpdate frm = null;

        public GarriLin()
        {
        }

        public void RunLiveUpdate()
        {
            RunLiveUpdate(false);
        }

        public void RunLiveUpdate(bool autorun)
        {
            // A later call while the form is still open only brings it forward, and the autorun
            // flag of that call is ignored.
            if (frm == null)
            {
                frm = new frmLiveUpdate();
                frm.FormClosed += frm_FormClosed;
                frm.Autorun = autorun;
                frm.Show();
            }
            else
                frm.Select();
        }

        void frm_FormClosed(object sender, EventArgs e)
        {
            // Clearing the field lets the next RunLiveUpdate call create a fresh form.
            frm = null;
            if (Shutdown != null)
            {
                Shutdown();
            }
        }

        public Object GetLastVersion()
        {
            return com.GetLastVersion();
        }

        public String GetLastVersionString()
        {
            return com.GetLastVersionString();
        }

        public Dictionary<String, String> GetModulesFromLicense()
        {
            return com.GetModulesFromLicense();
        }

        public Dictionary<String, String> GetModuleVersions()
        {
            return com.GetModuleVersions();
        }

        public String GetNewLicense()
        {
            return com.GetNewLicence();
        }

        public XmlNode GetSetupFileList()
        {
            // The service gets the highest installed version in its string form.
            return com.GetSetupFileList(GetCurrentlyInstalledMaxVersion().ToString());
        }
        public SetupDownloader RequestSetupWithMissingFiles(List<String> filelist)
        {
            SetupDownloader setup = new SetupDownloader();

            setup.com = com;
            // The handler is attached before RequestSpecialUpdate is called, so it is already in
            // place when the com object raises ResponseReady.
            com.ResponseReady += new LiveUpdateCom.ResponseReadyDelegate(setup.ResponseReady);

            com.RequestSpecialUpdate(filelist, GetCurrentlyInstalledMaxVersion().ToString());
            return setup;
        }

        /// <summary>
        /// Each licensed module key is looked up with an "M" prefix in the installed-version map,
        /// and a module with no entry counts as 0.0.0. The smallest version is kept. For example,
        /// licensed A and B with only MA=2.1.0 installed gives 2.1.0 and 0.0.0, so the result is
        /// 0.0.0. The result is null if the license lists no modules.
        /// </summary>
        public VersionNumber GetCurrentlyInstalledMinVersion()
        {
            Dictionary<String, String> modules = com.GetModulesFromLicense();
            Dictionary<String, String> programs = com.GetModuleVersions();
            VersionNumber result = null;
            VersionNumber ver = null;

            foreach (KeyValuePair<String, String> kv in modules)
            {
                String version = null;
                if (programs.TryGetValue("M" + kv.Key, out version))
                {
                    ver = new VersionNumber(version);
                }
                else
                {
                    ver = new VersionNumber("0.0.0");
                }

                if (result == null)
                {
                    result = ver;
                }
                else
                {
                    if (result > ver)
                    {
                        result = ver;
                    }
                }

            }
            return result;
        }
        /// <summary>
        /// Uses the same lookup as GetCurrentlyInstalledMinVersion but keeps the largest version.
        /// With the example there it returns 2.1.0, and it returns null when the license lists no
        /// modules.
        /// </summary>
        public VersionNumber GetCurrentlyInstalledMaxVersion()
        {
            Dictionary<String, String> modules = com.GetModulesFromLicense();
            Dictionary<String, String> programs = com.GetModuleVersions();
            VersionNumber result = null;
            VersionNumber ver = null;

            foreach (KeyValuePair<String, String> kv in modules)
            {
                String version = null;
                if (programs.TryGetValue("M" + kv.Key, out version))
                {
                    ver = new VersionNumber(version);
                }
                else
                {
                    ver = new VersionNumber("0.0.0");
                }

                if (result == null)
                {
                    result = ver;
                }
                else
                {
                    if (result < ver)
                    {
                        result = ver;
                    }
                }

            }
            return result;
        }

        public int UpdateInterval
        {
            get { return com.UpdateInterval; }
        }

        public bool AdminShouldUpdate
        {
            get { return com.AdminShouldUpdate; }
        }
        public bool UserIsAdmin
        {
            get { return com.UserIsAdmin; }
        }

        public String SystemVersion
        {
            get { return com.SystemVersion; }
        }
    }
}
