using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TallaFen;

namespace LiveUpdateComLib
{
    /// <summary>
    /// Client wrapper around the LiveUpdate web service. Every public call first clears the last
    /// error, and failures are recorded in LastErrorMessage and appended to LUComLog.txt under the
    /// roaming application data folder.
    /// </summary>
    public class LiveUpdateCom
    {
        private string m_CurrentLicenceKey = "";
        private bool   m_LicenseSetManually = false;
        private string m_LastVersionFromService = "";
        private string m_LastIntervalFromService = "60";
        private string m_ErrorMessage = "";
        /// <summary>
        /// Created lazily by p_CheckServiceInstance. GetUpdateCompleted is wired to this instance
        /// only, so any replacement would need the handler attached again.
        /// </summary>
        private LiveUpdateComLib.Liveupdate.Service1 m_serviceref = null;
        /// <summary>
        /// Used by p_GetModulesFromLicense. The synchronous calls overwrite it, and so does the
        /// GetUpdate completion, so the module list always reflects whichever call answered last.
        /// </summary>
        private System.Xml.XmlNode m_lastServerResponse = null;
        private string m_lastSetupURL = "";
        private bool m_SpecialUpdateRequested = false;
        /// <summary>
        /// The query from the last RequestUpdate or RequestSpecialUpdate. It is resent once when
        /// handling the completed response fails.
        /// </summary>
        private System.Xml.XmlNode m_Update_xmlnode = null;
        private bool m_UpdateResent = false;
        /// <summary>
        /// The context of the thread that made the last GetUpdate request, where ResponseReady is
        /// raised for its completion.
        /// </summary>
        private System.Threading.SynchronizationContext m_RequestContext = null;
        public delegate void ResponseReadyDelegate(bool Success);

        /// <summary>
        /// Destructor
        /// </summary>
        ~LiveUpdateCom()
        {
            if (m_serviceref != null)
            {
                try
                {
                    // Stops any pending async request when the object is finalized. Errors are
                    // swallowed because a finalizer must not throw.
                    m_serviceref.Abort();
                }
                catch { }
            }
        }


        /// <summary>
        /// Returns last error message from service
        /// </summary>
        public string LastErrorMessage
        {
            get
            {
                return m_ErrorMessage;
            }
        }

        /// <summary>
        /// Returns URL for last setup file found
        /// </summary>
        public string LastSetupURL
        {
            get
            {
                return m_lastSetupURL;
            }
        }

        /// <summary>
        /// Tells if admin should update for current class. Compare system version with version from Pelbenor server.
        /// </summary>
        /// <returns></returns>
        public bool AdminShouldUpdate
        {
            get
            {
                try
                {
                    // Fetches lazily, which means reading this property can make network calls and
                    // write to the registry.
                    if (m_LastVersionFromService == "") GetLastVersion();
                    VersionNumber LastVer = new VersionNumber(m_LastVersionFromService);
                    VersionNumber SysVer  = new VersionNumber(SystemVersion);
                    // When SystemVersion is empty, the VersionNumber constructor may throw. The catch
                    // below then turns that into false, so a missing system version reads as "no
                    // update".
                    if (LastVer > SysVer)
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    this.p_ReportError("AdminShouldUpdate", e.Message, true);
                }
                return false;
            }
        }

        /// <summary>
        /// Returns last suggested interval value from xml-response 
        /// </summary>
        public int UpdateInterval
        {
            get
            {
                // This tests the version string, not the interval. An empty "//UpdateTime" answer
                // keeps the value from before the call, and the default of "60" survives only
                // until a version has been fetched.
                if (m_LastVersionFromService.Length == 0) GetLastVersionString();
                // sfint returns 0 for non-numeric text and for overflow, so callers must handle an
                // interval of 0.
                return Subroutines.sfint(m_LastIntervalFromService);
            }
        }

        /// <summary>
        /// Tells if user is administrator. Is stored when running LiveUpdate
        /// </summary>
        public bool UserIsAdmin
        {
            get
            {
                // Compared case-sensitively: "True" or "TRUE" reads as not admin.
                if (Subroutines.GetCurrentUserString("Software\\Pelbenor Micro\\LiveUpdate", "UserIsPelbenorAdministrator") == "true")
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Returns current system version 
        /// </summary>
        public string SystemVersion
        {
            get
            {
                return Subroutines.GetCurrentUserString("Software\\Pelbenor Micro\\LiveUpdate", "systemVersion");
            }
        }


        /// <summary>
        /// returns LastVersion from Service. 
        /// </summary>
        public string GetLastVersionString()
        {
            p_ResetErrors();
            System.Xml.XmlNode response = null;

            // Only fails when the proxy cannot be created. The reason is then in LastErrorMessage.
            if (!this.p_CheckServiceInstance) return "";

            // Cleared before the call, so a failed query leaves it empty and the lazy "== \"\""
            // checks elsewhere query again.
            m_LastVersionFromService = "";
            try
            {
                // Validates the stored local key (lic1, falling back to DemoLic). A key set
                // through SetLocalLicenseKey is not the one checked here.
                if (m_serviceref.IsLicenseValid(this.p_GetLocalLicenseKey()) == false)
                {
                    throw new InvalidLicenseException();
                }

                response = m_serviceref.GetLastVersion(this.p_BuildQueryXml("", null, false));
                if (response != null)
                {
                    m_LastVersionFromService = Subroutines.ExtractXmlValue(response, "//VERSION");
                    m_LastIntervalFromService = Subroutines.ExtractXmlValue(response, "//UpdateTime");
                    if (m_LastIntervalFromService.Length > 0)
                    {
                        // The registry value is written only when it changes. The path differs in
                        // case from the other calls ("SoftWare"), but registry key names are
                        // case-insensitive.
                        if (Subroutines.GetCurrentUserString("SoftWare\\Pelbenor Micro\\LiveUpdate", "Interval") != m_LastIntervalFromService)
                        {
                            Subroutines.SetCurrentUserString("SoftWare\\Pelbenor Micro\\LiveUpdate", "Interval", m_LastIntervalFromService);
                        }
                    }

                    // Replaces the stored Lic1..Lic100 values with the licences in this response.
                    this.p_ExportLicenses(response);
                }
                m_lastServerResponse = response;
                if (response != null)
                {
                    this.p_SaveToXMLFile("lu_lastresponse.xml", response.OuterXml, true);
                }

                return m_LastVersionFromService;
            }
            catch (InvalidLicenseException e)
            {
                // An invalid licence is rethrown without being logged, so callers must catch
                // InvalidLicenseException themselves.
                throw e;
            }
            catch (Exception e)
            {
                p_ReportError("GetLastVersionString", e.Message, true);
                throw e;
            }
        }

        /// <summary>
        /// Returns last version from the server for the specific system.
        /// </summary>
        /// <returns></returns>
        public object GetLastVersion()
        {
            string lastVer = this.GetLastVersionString();
            // An empty version returns null instead of a VersionNumber, and ExistNewVersion treats
            // null as failure.
            if (lastVer.Length > 0)
                return new VersionNumber(lastVer);
            else
                return null; 
        }


        /// <summary>
        /// Check if server has a new licence. No error-log. 
        /// </summary>
        /// <returns></returns>
        public string GetNewLicence()
        {
            p_ResetErrors();
            System.Xml.XmlNode response = null;

            if (!this.p_CheckServiceInstance) return "";

            try
            {
                response = m_serviceref.GetNewLicenc(this.p_BuildQueryXml("", null, false));
                if (response != null)
                {
                    // Any text content counts as a new licence, and an empty body returns "".
                    return response.InnerText;
                }
            }
            catch (Exception e)
            {
                this.p_ReportError("GetNewLicence", e.Message, true);
                return "";
            }
            return "";
        }


        /// <summary>
        /// Get the path to pelbenorReg.xml
        /// </summary>
        /// <returns></returns>
        public string GetPelbenorRegPath()
        {
            string path = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            this.p_ResetErrors();
            if (path.Length > 0)
            {
                // Substring with length 0 always yields "", so the comparison is always unequal
                // and a backslash is always appended.
                if (path.Substring(path.Length - 1, 0) != "\\")
                {
                    path += "\\";
                }
                path += "alridor\\";
            }
            else
            {
                // Used only when the application data folder cannot be resolved.
                path = "C:\\WINDOWS\\TEMP\\";
            }
            return path + "pelbenorReg.xml";
        }

        public Dictionary<string, string> GetModulesFromLicense()
        {
            this.p_ResetErrors();
            // Requery=true makes a GetLastVersion call to the server before reading modules.
            Dictionary<string, string> ret = p_GetModulesFromLicense(true);
            if (ret == null)
                return new Dictionary<string, string>();
            else
                return ret;
        }


        public Dictionary<string, string> GetModuleVersions()
        {
            this.p_ResetErrors();

            string path = this.p_GetVersionRegKeyPath();
            Dictionary<string, string> vers = Subroutines.GetLocalMachineKeyValues(path);
            if (vers == null)
                return new Dictionary<string, string>();
            else
                return vers;
        }

        /// <summary>
        /// Get current licence key
        /// </summary>
        /// <returns></returns>
        public string GetLocalLicenseKey()
        {
            return this.p_GetLocalLicenseKey();
        }

        /// <summary>
        /// Set local licence key manually. This licence defineses what modules to be updated (read from server service). 
        /// </summary>
        /// <param name="key"></param>
        public void SetLocalLicenseKey(string key)
        {
            // The manual flag is only recorded here. p_BuildQueryXml uses this key whenever it is
            // non-empty, manual or not.
            m_CurrentLicenceKey = key;
            m_LicenseSetManually = true;
        }


        /// <summary>
        /// Check if there exist a new version for <Licence Key>. Raises a ResponseReady event when ready. 
        /// ResponseReady(bool Success).
        /// </summary>
        public void ExistNewVersion()
        {
            string VerInUse = "";

            p_ResetErrors();
            // Get last version. (the version that are recommended from the server)
            VersionNumber lastver = (VersionNumber) GetLastVersion();
            // A null result can come from an empty VERSION node or from a null response.
            // ResponseReady is then raised synchronously, when anyone has subscribed.
            if (lastver == null)
            {
                p_ReportError("ExistNewVersion", "Could not get last version from server.", true);
                if (ResponseReady != null) ResponseReady(false);
            }
            else
            {
                // Get module versions. (the modules from local pc)
                Dictionary<string, string> vers = this.GetModuleVersions();

                // Get list of modules from license.
                Dictionary<string, string> LicMod = this.p_GetModulesFromLicense(false);

                // If in userdata: use system version in stead of module version if user is not admin. 
                string SysVer = this.SystemVersion;
                // Non-admin users compare against the installed system version rather than the
                // server's recommendation, and ask the server to update to that version.
                if (SysVer.Length > 0)
                {
                    VersionNumber InstVer = new VersionNumber(SysVer);
                    if (InstVer != null)
                    {
                        if (UserIsAdmin == false)
                        {
                            lastver = InstVer;
                            VerInUse = SysVer;
                        }
                    }
                }

                // Chech modules. If one or more modules is lower than recommended, return true
                bool DetectedLower = false;
                // Module IDs are looked up in the registry as "M" + ID. For example, ID "12"
                // matches the value name "M12".
                foreach (string key in LicMod.Keys)
                {
                    VersionNumber inVer;
    
                    if (vers.ContainsKey("M" + key))
                    {
                        inVer = new VersionNumber(vers["M" + key]);
                    }
                    else
                    {
                        // A licensed module with no registry entry is treated as version 3.0.0, so
                        // it triggers an update only when the target version is higher than that.
                        inVer = new VersionNumber("3.0.0");
                    }
                    if (inVer < lastver)
                    {
                        DetectedLower = true;
                        break;
                    }
                }
                if (DetectedLower)
                {
                    // An empty VerInUse (admin) makes p_BuildQueryXml fall back to the server's
                    // recommended version. Success is reported later through ResponseReady, from
                    // the GetUpdate completion.
                    RequestUpdate (VerInUse);
                }
                else if (ResponseReady != null) ResponseReady(false);
            }

        }

        /// <summary>
        /// Request a system update from the server.
        /// </summary>
        /// <returns></returns>
        public bool RequestUpdate(string ToVersion)
        {
            this.p_ResetErrors();
            m_lastSetupURL = "";

            if (!this.p_CheckServiceInstance) return false;

            // This must run before the query is built, because an empty ToVersion is filled from
            // m_LastVersionFromService, and otherwise defaults to "1.0.0".
            if (m_LastVersionFromService == "") GetLastVersionString();

            System.Xml.XmlNode QueryXml;
            try
            {
                QueryXml = this.p_BuildQueryXml(ToVersion, null, true);
      
                // Cancels any earlier pending call on this proxy before starting the new
                // GetUpdate.
                m_serviceref.Abort();

                this.p_StartGetUpdate(QueryXml);
            }
            catch (Exception e)
            {
                this.p_ReportError("RequestUpdate", e.Message, true);
                return false;
              
            }
            return true;
        }

        /// <summary>
        /// Request a file list that should be checked against local files (This list will be specific since it specifies exact versions that should be copied to local pc)
        /// </summary>
        /// <param name="ToVersion"></param>
        /// <returns></returns>
        public System.Xml.XmlNode GetSetupFileList(string ToVersion)
        {
            this.p_ResetErrors();
            System.Xml.XmlNode response = null;

            if (!this.p_CheckServiceInstance) return null;

            // With an empty ToVersion, the server's last version is loaded so the query carries
            // it.
            if (ToVersion.Length == 0)
            {
                if (m_LastVersionFromService == "") GetLastVersionString();
            }
            try
            {
                if (m_serviceref.IsLicenseValid(this.p_GetLocalLicenseKey()) == false)
                {
                    throw new InvalidLicenseException();
                }

                response = m_serviceref.GetSystemCheckList(this.p_BuildQueryXml(ToVersion, null, false));
                m_lastServerResponse = response;
                if (response != null)
                {
                    this.p_SaveToXMLFile("lu_lastresponse.xml", response.OuterXml, true);
                }
                return response;
            }
            catch (InvalidLicenseException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                p_ReportError("GetSetupFileList", e.Message, true);
                throw e;
            }
        }

        /// <summary>
        /// Request special update. Requires a list of files to be updated.
        /// When response is ready, this class' event ResponseReady is raised. rejectreason may not be recognized!!
        /// </summary>
        /// <param name="FileList"></param>
        public void RequestSpecialUpdate(List<string> FileList, string ToVersion)
        {
            this.p_ResetErrors();

            if (!this.p_CheckServiceInstance) return;
            if (m_LastVersionFromService == "") GetLastVersionString();

            System.Xml.XmlNode QueryXml;
            try
            {
                // A file list replaces the UPDATETOVERSION element in the query, so ToVersion is
                // not sent here.
                QueryXml = this.p_BuildQueryXml(ToVersion, FileList, false);
                // Tells the completion handler to skip the setup-lock polling for this response.
                // Set before the call, since the completion may run before the call returns.
                m_SpecialUpdateRequested = true;
                this.p_StartGetUpdate(QueryXml);
            }
            catch (Exception e)
            {
                // The error is reported under the name "RequestUpdate", and nothing is returned,
                // so callers learn of failure only through LastErrorMessage.
                this.p_ReportError("RequestUpdate", e.Message, true);
            }
        }

        /// <summary>
        /// Event that is raised when webservice answears after Update call. 
        /// True means success, false is fail.
        /// </summary>
        public event ResponseReadyDelegate ResponseReady;

        /// <summary>
        /// Event that is raised if service answear on GetUpdateAsync call.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_serviceref_GetUpdateCompleted(object sender, LiveUpdateComLib.Liveupdate.GetUpdateCompletedEventArgs e)
        {
            bool     success  = false;
            string   setupURL = "";

            try
            {
                m_lastServerResponse = e.Result;
                this.p_ExportLicenses(e.Result);
                this.p_SaveToXMLFile("lu_lastresponse.xml", e.Result.OuterXml, true);
                
                // The first Setup2 element holds the setup URL. Its presence sets success before
                // the lock check runs.
                System.Xml.XmlNodeList nodeList = e.Result.SelectNodes("//Setup2");
                if (nodeList != null)
                {
                    if (nodeList.Count > 0)
                        setupURL = nodeList.Item(0).InnerText;
                }

                // Check if setup url exists in pelbenor messages...
                if (setupURL.Length > 0)
                    success = true;

                m_lastSetupURL = setupURL;

                // Check and wait if setup is locked on the server.
                // Polls every 10 seconds until the server reports the setup as unlocked or timed out.
                if (m_SpecialUpdateRequested)
                {
                    // Setup for special updates ( some setup may be running already).
                    m_SpecialUpdateRequested = false;
                }
                else
                {
                    // Blocks the completion thread, a pool thread, polling every 10 s, until the
                    // server reports the setup unlocked or timed out. There is no client-side limit
                    // on the wait. After an unlocked answer, success is whether a URL was found.
                    while (true)
                    {
                        System.Xml.XmlNode lockStatus = m_serviceref.IsSetupLockedXML(setupURL);
                        if (lockStatus.SelectSingleNode("//Locked").InnerText == "True")
                        {
                            if (lockStatus.SelectSingleNode("//TimeOut").InnerText == "True")
                            {
                                p_ReportError("m_serviceref_GetUpdateCompleted", "Det har skjedd en feil på LiveUpdate-tjenesten. Vennligst prøv igjen senere.", true);
                                success = false;
                                break;
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(10000);
                            }
                        }
                        else
                        {
                            success = (setupURL.Length > 0);
                            break; // jump out when setup is unlocked.
                        }
                    } // wait for setup to be unlocked
                } // else wait for setup to be unlocked (if not special update)
                p_RaiseResponseReady(success);
            } // try 
            catch (Exception ex)
            {
                // Any failure in handling, including a failed call and an exception thrown by a
                // ResponseReady subscriber, aborts and resends the stored query once, so the
                // handler can run again for the same request. A second failure is reported.
                m_serviceref.Abort();
                if (!m_UpdateResent)
                {
                    m_UpdateResent = true;
                    m_serviceref.GetUpdateAsync(m_Update_xmlnode);
                }
                else
                {
                    p_ReportError("m_serviceref_GetUpdateCompleted", ex.GetBaseException().Message, true);
                    p_RaiseResponseReady(false);
                }
            }
        }
        
        // ---------------------------  private ----------------------------

        /// <summary>
        /// Starts GetUpdate for the query, stored first, since the completion may run before the
        /// call returns, and resent once if handling it fails. The call is started without this
        /// thread's context, so the completion, which may wait for the setup lock, runs on a pool
        /// thread and not on the caller's (UI) thread. ResponseReady goes back to that context.
        /// </summary>
        private void p_StartGetUpdate(System.Xml.XmlNode QueryXml)
        {
            m_Update_xmlnode = QueryXml;
            m_UpdateResent = false;
            m_RequestContext = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            m_serviceref.GetUpdateAsync(QueryXml);
            System.Threading.SynchronizationContext.SetSynchronizationContext(m_RequestContext);
        }

        /// <summary>
        /// Raises ResponseReady, when anyone has subscribed, on the context of the thread that made
        /// the request, where it has one.
        /// </summary>
        private void p_RaiseResponseReady(bool success)
        {
            if (ResponseReady == null) return;
            if (m_RequestContext == null) ResponseReady(success);
            else m_RequestContext.Send(delegate { ResponseReady(success); }, null);
        }

        /// <summary>
        /// Export licenses from service response. 
        /// </summary>
        /// <returns></returns>
        private bool p_ExportLicenses(System.Xml.XmlNode GetUpdateResponse)
        {
            int expcnt = 0;
            try
            {
                // SelectNodes returns a list, possibly empty, rather than null, so this branch
                // always runs. A response with no Lisens nodes therefore deletes Lic1..Lic100.
                System.Xml.XmlNodeList licensNodes = GetUpdateResponse.SelectNodes("//Lisens");
                if (licensNodes != null)
                {
                    Subroutines.SetCurrentUserString("Software\\Pelbenor Micro\\LiveUpdate", "LicFromServiceFlag", "True");
                    foreach (System.Xml.XmlNode nd in licensNodes)
                    {
                        expcnt++;
                        Subroutines.SetCurrentUserString("Software\\Pelbenor Micro\\LiveUpdate", "Lic" + expcnt.ToString(), nd.InnerText);

                    }

                    // Clears stale slots after the last exported licence, up to Lic100. For
                    // example, with 2 licences, Lic3..Lic100 are deleted.
                    while (expcnt < 100)
                    {
                        expcnt++;
                        // Remove licence and demolicence from user registry:
                        try
                        {
                            Subroutines.DeleteCurrentUserString("Software\\Pelbenor Micro\\LiveUpdate", "Lic" + expcnt.ToString());
                        }
                        catch { }
                    }

                    return true;
                }

            }
            catch (Exception e)
            {
                p_ReportError("p_ExportLicenses", e.Message, true);
            }
            return false;
        }

        /// <summary>
        /// Returns modules lisenced for last communication with service. 
        /// LiceneseKey = module id and value = module name
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> p_GetModulesFromLicense(bool Requery)
        {
            // Maps module ID to module name, built from the mModule and tModule elements of the
            // last server response.
            Dictionary<string, string> Modules = new Dictionary<string, string>();

            // Requery servie for modulestatus
            if (Requery) GetLastVersionString();


            // Returns an empty map, never null, when there has been no successful response yet.
            if (m_lastServerResponse == null) return Modules;

            System.Xml.XmlNodeList nodeList;

            nodeList = m_lastServerResponse.SelectNodes("//mModule");
            foreach (System.Xml.XmlNode nd in nodeList)
            {
                // Add throws on a duplicate ID, including an ID present in both mModule and
                // tModule, and on a missing ID or Name attribute.
                Modules.Add(nd.Attributes["ID"].Value, nd.Attributes["Name"].Value);
            }

            nodeList = m_lastServerResponse.SelectNodes("//tModule");
            foreach (System.Xml.XmlNode nd in nodeList)
            {
                Modules.Add(nd.Attributes["ID"].Value, nd.Attributes["Name"].Value);
            }
            return Modules;
        }

        /// <summary>
        /// Check if service is instansiated. If not, create an instance.
        /// Returns false if error is raised. LastError setting will be 
        /// set to the error message.
        /// </summary>
        /// <returns></returns>
        private bool p_CheckServiceInstance
        {
            get
            {
                if (m_serviceref == null)
                {
                    try
                    {
                        m_serviceref = new LiveUpdateComLib.Liveupdate.Service1();
                        // Uses the system default proxy settings for the service calls.
                        m_serviceref.Proxy = System.Net.WebProxy.GetDefaultProxy();

                        // IMPORTANT! setup event:
                        m_serviceref.GetUpdateCompleted += new LiveUpdateComLib.Liveupdate.GetUpdateCompletedEventHandler(this.m_serviceref_GetUpdateCompleted);
                    }
                    catch (Exception e)
                    {
                        p_ReportError("p_CheckServiceInstance", "Error creating servicelink:" + e.Message, true);
                        return false;
                    }
                }
                return true;
            }
        } 

        /// <summary>
        /// Get the local licence to calling user
        /// </summary>
        /// <returns></returns>
        private string p_GetLocalLicenseKey()
        {
            string key;
            try
            {
                // The first exported licence slot, "Lic1" as p_ExportLicenses writes it, takes
                // priority.
                key = Subroutines.GetCurrentUserString("Software\\Pelbenor Micro\\LiveUpdate", "Lic1");
                if (key.Length > 0) return key;

                // Add support also for demo licences:
                return Subroutines.GetCurrentUserString("Software\\Pelbenor Micro\\LiveUpdate", "DemoLic");
            }
            catch (Exception e)
            {
                p_ReportError("p_GetLocalLicenseKey", e.Message, true);
            }
            return "";
        }

        /// <summary>
        /// Returns XML document that is to be used as a query parameter for most functions at the service.
        /// </summary>
        /// <returns></returns>
        private System.Xml.XmlNode p_BuildQueryXml(string ToVersion, List<string> FileList, bool IncludeEmptyModules)
        {
            // Version precedence: the explicit argument, then the server's last version, then
            // "1.0.0".
            if (ToVersion.Length == 0) ToVersion = m_LastVersionFromService;

            // Cached after the first lookup, so later registry changes are not seen by this
            // instance.
            if (m_CurrentLicenceKey.Length == 0)
                m_CurrentLicenceKey = this.p_GetLocalLicenseKey();


            if (ToVersion.Length == 0) ToVersion = "1.0.0"; 
            // The key and versions are concatenated without escaping, so a key containing "<" or
            // "&" makes LoadXml below throw. File names are escaped.
            string XMLstr = "<LiveUpdate><LICENSEKEY>" + m_CurrentLicenceKey + "</LICENSEKEY>";
            
            if (FileList != null)
            {
                XMLstr += "<Files>";
                foreach (string str in FileList)
                {
                    XMLstr += "<File>" + System.Security.SecurityElement.Escape(str) + "</File>";
                }
                XMLstr += "</Files>";
            }
            else
            {
                XMLstr += "<UPDATETOVERSION><UPDATETOVERSION>" + ToVersion + "</UPDATETOVERSION></UPDATETOVERSION>";
            }

            // Add modules and versions:
            XMLstr += this.p_GetModuleVersions(IncludeEmptyModules);

            XMLstr += "</LiveUpdate>";
            
            // Every query is also written to lu_lastquery.xml in application data, overwriting the
            // previous one.
            p_SaveToXMLFile("lu_lastquery.xml", XMLstr, true);

            System.Xml.XmlDocument xdoc = new System.Xml.XmlDocument();
            xdoc.LoadXml(XMLstr);
            // The root LiveUpdate element, since the string has no XML declaration.
            return xdoc.FirstChild;

        }

        private string p_GetVersionRegKeyPath()
        {
            //HKEY_LOCAL_MACHINE\Software\Wow6432Node\Pelbenor Micro\Pelbenor32\Versjon

            string PelbenorKeyBaseLM;
            // This mirrors the 32-bit registry view on 64-bit systems, detected by the presence of
            // the vendor key under Wow6432Node.
            if (Subroutines.Has64BitLocalMachine)
                PelbenorKeyBaseLM = @"SOFTWARE\Wow6432Node";
            else
                PelbenorKeyBaseLM = @"SOFTWARE";
            PelbenorKeyBaseLM += "\\" + "Pelbenor Micro\\Pelbenor32\\Versjon";

            return PelbenorKeyBaseLM;
        }

        /// <summary>
        /// Get module versions in XML-format
        /// </summary>
        /// <returns></returns>
        private string p_GetModuleVersions(bool includeEmptyModules)
        {
            StringBuilder retXml = new StringBuilder(1020);
            string PelbenorKeyBaseLM = this.p_GetVersionRegKeyPath();

            Dictionary<string, string> vers = Subroutines.GetLocalMachineKeyValues(PelbenorKeyBaseLM);
            if (includeEmptyModules)
            {
                // Adds licensed modules missing locally with version "0.0.0", so the server is
                // asked for them too.
                Dictionary<string, string> licmods = this.p_GetModulesFromLicense(false);
                foreach (string key in licmods.Keys)
                {
                    if (!vers.ContainsKey("M" + key))
                    {
                        vers.Add("M" + key, "0.0.0");
                    }
                }
            }

            // GetLocalMachineKeyValues never returns null, so this fallback does not run in practice.
            // An absent key instead produces no VERSION elements.
            if (vers == null)
            {
                vers = new Dictionary<string,string>();
                vers.Add("M1", "0.0.0"); // no module are found - do not know why..
            }

            if (vers != null)
            {
                foreach (string key in vers.Keys)
                {
                    retXml.Append("<VERSION>");
                    retXml.Append("<VERSIONNAME>" + key + "</VERSIONNAME>");
                    retXml.Append("<VERSIONVALUE>" + vers[key] + "</VERSIONVALUE>");
                    retXml.Append("</VERSION>");
                }

                return retXml.ToString();
            }
            else return "";
        }

        /// <summary>
        // Log last response xml to file:
        /// </summary>
        /// <param name="xmlText"></param>
        private void p_SaveToXMLFile(string filename, string xmlText, bool CreateHeader)
        {
            // Overwrites the file on each call.
            string path = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + filename;

            using (System.IO.StreamWriter swr = System.IO.File.CreateText(path))
            {
                if (CreateHeader) swr.WriteLine("<?xml version='1.0' encoding='utf-8'?>");
                swr.WriteLine(xmlText);
                swr.Close();
            }
        }

        /// <summary>
        /// Append text to logfile
        /// </summary>
        /// <param name="value"></param>
        private void p_logEx(string value)
        {
            string path = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\LUComLog.txt";

            using (System.IO.StreamWriter swr = (System.IO.File.Exists(path) ? System.IO.File.AppendText(path) : System.IO.File.CreateText(path)))
            {
                swr.WriteLine(value);
                swr.Close();
            }
        }

        /// <summary>
        /// Internal error-handling. Reports back via public property LastErrMsg
        /// Set SendToLog to send message to Log if sendingLogs are enabled.
        /// </summary>
        /// <param name="msg"></param>
        private void p_ReportError(string source, string msg, bool SendToLog)
        {
            // Keeps only the most recent error. Each public call clears it first.
            m_ErrorMessage = "Error in " + source + ":" + msg;
            if (SendToLog)
            {
                p_logEx(m_ErrorMessage);
            }
        }

        /// <summary>
        /// Call this when resetting errors caused from previous activities
        /// </summary>
        private void p_ResetErrors()
        {
            m_ErrorMessage = "";
        }
    }
}
