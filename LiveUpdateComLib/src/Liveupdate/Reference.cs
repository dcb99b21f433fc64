namespace LiveUpdateComLib.Liveupdate {
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.312")]
    public delegate void IsLicenseValidCompletedEventHandler(object sender, IsLicenseValidCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.312")]
    public delegate void GetSystemCheckListCompletedEventHandler(object sender, GetSystemCheckListCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.312")]
    public delegate void GetNewLicencCompletedEventHandler(object sender, GetNewLicencCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.312")]
    public delegate void IsSetupLockedCompletedEventHandler(object sender, IsSetupLockedCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.312")]
    public delegate void GetLastVersionCompletedEventHandler(object sender, GetLastVersionCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.312")]
    public delegate void GetUpdateCompletedEventHandler(object sender, GetUpdateCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.312")]
    public delegate void IsSetupLockedXMLCompletedEventHandler(object sender, IsSetupLockedXMLCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.312")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="Service1Soap", Namespace="http://tempuri.org/")]
    public partial class Service1 : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetUpdateOperationCompleted;
        
        /// <remarks/>
        public Service1() {
            this.Url = global::LiveUpdateComLib.Properties.Settings.Default.LiveUpdateComLib_Liveupdate_Service1;
        }
        
        /// <remarks/>
        public event GetUpdateCompletedEventHandler GetUpdateCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IsLicenseValid", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool IsLicenseValid(string LicenseKey) {
            object[] results = this.Invoke("IsLicenseValid", new object[] {
                        LicenseKey});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetSystemCheckList", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlNode GetSystemCheckList(System.Xml.XmlNode QueryXml) {
            object[] results = this.Invoke("GetSystemCheckList", new object[] {
                        QueryXml});
            return ((System.Xml.XmlNode)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetNewLicenc", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlNode GetNewLicenc(System.Xml.XmlNode QueryXml) {
            object[] results = this.Invoke("GetNewLicenc", new object[] {
                        QueryXml});
            return ((System.Xml.XmlNode)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetLastVersion", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlNode GetLastVersion(System.Xml.XmlNode QueryXml) {
            object[] results = this.Invoke("GetLastVersion", new object[] {
                        QueryXml});
            return ((System.Xml.XmlNode)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetUpdate", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlNode GetUpdate(System.Xml.XmlNode QueryXml) {
            object[] results = this.Invoke("GetUpdate", new object[] {
                        QueryXml});
            return ((System.Xml.XmlNode)(results[0]));
        }
        
        /// <remarks/>
        public void GetUpdateAsync(System.Xml.XmlNode QueryXml) {
            if ((this.GetUpdateOperationCompleted == null)) {
                this.GetUpdateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetUpdateOperationCompleted);
            }
            this.InvokeAsync("GetUpdate", new object[] {
                        QueryXml}, this.GetUpdateOperationCompleted, null);
        }
        
        private void OnGetUpdateOperationCompleted(object arg) {
            if ((this.GetUpdateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetUpdateCompleted(this, new GetUpdateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IsSetupLockedXML", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlNode IsSetupLockedXML(string SetupURL) {
            object[] results = this.Invoke("IsSetupLockedXML", new object[] {
                        SetupURL});
            return ((System.Xml.XmlNode)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.312")]
    public partial class GetUpdateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetUpdateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public System.Xml.XmlNode Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.Xml.XmlNode)(this.results[0]));
            }
        }
    }
    
    // Only GetUpdate is called asynchronously; the other operations' event args are kept so
    // that their delegates compile.
    public partial class IsLicenseValidCompletedEventArgs : System.EventArgs { }
    public partial class GetSystemCheckListCompletedEventArgs : System.EventArgs { }
    public partial class GetNewLicencCompletedEventArgs : System.EventArgs { }
    public partial class IsSetupLockedCompletedEventArgs : System.EventArgs { }
    public partial class GetLastVersionCompletedEventArgs : System.EventArgs { }
    public partial class IsSetupLockedXMLCompletedEventArgs : System.EventArgs { }
}
