// Stand-in for the LiveUpdate SOAP web service, a licence server that cannot be had here. It
// listens on loopback only and refuses every licence: IsLicenseValid answers false for every key,
// and GetNewLicenc answers with no new licence. The operations that LiveUpdateCom reaches only
// behind a valid licence are not here. Each request is printed with the licence key it carries.
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace Stubs
{
    public class LiveUpdateService
    {
        private HttpListener m_listener = new HttpListener();

        public LiveUpdateService(int port)
        {
            m_listener.Prefixes.Add("http://localhost:" + port + "/liveupdate/");
        }

        public void Start()
        {
            m_listener.Start();
            new Thread(p_Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            m_listener.Close();
        }

        private void p_Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return; // the listener was stopped
                }
                p_Answer(context);
            }
        }

        private void p_Answer(HttpListenerContext context)
        {
            try
            {
                XmlDocument request = new XmlDocument();
                request.Load(context.Request.InputStream);
                XmlNode call = request.SelectSingleNode("/*/*[local-name()='Body']/*");
                string operation = call.LocalName;
                XmlNode key = call.SelectSingleNode(".//*[local-name()='LicenseKey' or local-name()='LICENSEKEY']");
                Console.WriteLine(operation + " " + (key == null ? "" : key.InnerText));

                string result;
                if (operation == "IsLicenseValid")
                    result = "false";
                else if (operation == "GetNewLicenc")
                    result = "";
                else
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    return;
                }

                byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                    + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                    + "<" + operation + "Response xmlns=\"http://tempuri.org/\"><" + operation + "Result>" + result
                    + "</" + operation + "Result></" + operation + "Response></soap:Body></soap:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("Bad request: " + e.Message);
                context.Response.StatusCode = 400;
                context.Response.Close();
            }
        }

        /// <summary>
        /// LiveUpdateService.exe [PORT]: serves http://localhost:PORT/liveupdate/liveupdate.asmx
        /// (PORT 8765 by default) until Ctrl+C.
        /// </summary>
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            LiveUpdateService service = new LiveUpdateService(port);
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };

            service.Start();
            Console.WriteLine("LiveUpdate stand-in on http://localhost:" + port + "/liveupdate/liveupdate.asmx; it refuses every licence. Ctrl+C ends it.");
            stop.WaitOne();
            service.Stop();
        }
    }
}
