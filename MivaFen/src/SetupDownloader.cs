/*
 * Waits for the update service's response through ResponseReady. On success it downloads the setup
 * program from the com object's LastSetupURL on a new thread and writes it to a fixed file in the
 * temp folder. Progress is raised after each chunk is written. Finished is raised once with the
 * saved path, or with null after a reported failure. Both events are raised on the download
 * thread, so WinForms handlers have to marshal to the UI thread themselves.
 */
using System;
using System.Threading;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace MivaFen
{
    public class SetupDownloader
    {
        public delegate void ProgressEventHandler(long total, long progress);
        public delegate void FinishedEventHandler(String filename);
        private Thread m_dlThread = null;

        public event ProgressEventHandler Progress;
        public event FinishedEventHandler Finished;

        private string m_url;
        public string Url
        {
            set { m_url = value; }
        }

        private LiveUpdateComLib.LiveUpdateCom m_com;
        /// <summary>
        /// Must be set before ResponseReady runs, because both the failure message and
        /// DownloadSetup read from it.
        /// </summary>
        public LiveUpdateComLib.LiveUpdateCom com
        {
            set { m_com = value; }
        }

        /// <summary>
        /// Handler for the com object's ResponseReady event.
        /// </summary>
        public void ResponseReady(bool success)
        {
            if (success)
            {
                m_dlThread = new Thread(new ThreadStart(DownloadSetup));
                m_dlThread.Start();
            }
            else
            {
                MessageBox.Show("Feilmelding fra oppdateringstjenesten: " + m_com.LastErrorMessage);
                if (Finished != null)
                {
                    Finished(null);
                }

            }
        }

        public void DownloadSetup()
        {
            // Whatever value was set through Url is replaced here by the com object's setup URL.
            m_url = m_com.LastSetupURL;

            FileStream fs = null;
            Stream st = null;
            // The name is the same on every run, so any earlier download is deleted and
            // overwritten.
            string tempfilename = Path.GetTempPath() + "GarriLinSetup.exe";
            try
            {
                HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(m_url);
                HttpWebResponse wresp = (HttpWebResponse)wr.GetResponse();
                // This is -1 when the server sends no length, and that value reaches Progress as
                // total.
                long total = wresp.ContentLength;
                st = wresp.GetResponseStream();

                if (File.Exists(tempfilename))
                    File.Delete(tempfilename);
                fs = new FileStream(tempfilename, FileMode.Create, FileAccess.Write, FileShare.None);

                int n = 0;
                int progress = 0;
                byte[] streambuffer = new byte[2048];
                // Reads in chunks of up to 2048 bytes until Read returns 0. For a 5000-byte body
                // read in full chunks, progress is reported at 2048, 4096 and 5000.
                while ((n = st.Read(streambuffer, 0, streambuffer.Length)) > 0)
                {
                     fs.Write(streambuffer, 0, n);
                     progress += n;
                     if (Progress != null)
                     {
                         Progress(total, progress);
                     }
                }

                // Closed before Finished so the handler can open the finished file; the finally
                // block closes them again.
                if (fs != null) fs.Close();
                if (st != null) st.Close();



                if (Finished != null)
                {
                    Finished(tempfilename);
                }
            }
            catch (WebException webex)
            {
                // The URL is shown with the web error, then Finished gets null.
                MessageBox.Show(webex.Message + "\n" + m_url);
                if (Finished != null)
                {
                    Finished(null);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                if (Finished != null)
                {
                    Finished(null);
                }
            }
            finally
            {
                // Runs on every path, including a thread abort, which is caught without a message
                // and without raising Finished.
                if (fs != null) fs.Close();
                if (st != null) st.Close();
            }
        }
    }
}
