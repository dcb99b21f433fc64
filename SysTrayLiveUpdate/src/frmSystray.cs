/*
 * Runs a hidden tray form that periodically asks a LiveUpdateCom object whether a new version
 * exists and reacts to its ResponseReady callback by changing the tray icon, balloon tips and menu
 * text. Three WinForms timers share the work: timerLiveUpdate starts checks (first after 10
 * seconds, then at the configured interval), timerCheckInterval rereads that interval every ten
 * minutes, and timerSystemVersion compares licensed module versions with the system version.
 * m_isBusyChecking is set when a check starts and cleared by ResponseReady or by the starting
 * method's catch. Most handlers swallow exceptions silently.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using LiveUpdateComLib;
using MivaFen;
using TallaFen;
using Microsoft.Win32;
using System.Timers;


namespace SysTrayLiveUpdate
{
    /// <summary>
    /// The form is never shown: Load hides it, so the NotifyIcon and its context menu are the whole
    /// interface, and WinForms timers raise their ticks on the UI thread.
    /// </summary>
    public class frmSystray : Form

    {
        /// <summary>
        /// Source of everything external here: the version check, its ResponseReady result, the
        /// configured interval, module versions and licensed modules.
        /// </summary>
        private LiveUpdateCom m_Liveupdate;
        private GarriLin m_GarriLin;
        
        /// <summary>
        /// Licensed modules keyed by module name; filled in p_IsLocalSystemConflict when empty and
        /// replaced after every ResponseReady.
        /// </summary>
        private Dictionary<string, string> m_LicencedModules;
        /// <summary>
        /// Result of the last completed check: true when ResponseReady reported Success.
        /// </summary>
        private bool m_isNewVersionAvailable;
        /// <summary>
        /// True from the start of a check until ResponseReady or the starting method's catch clears
        /// it; p_StartGarriLin does nothing while it is set.
        /// </summary>
        private bool m_isBusyChecking;
        /// <summary>
        /// Marks a check the user started from the menu; only such checks show the "no updates"
        /// balloon, and it is cleared after each response.
        /// </summary>
        private bool m_isEnforcedCheck;

        /// <summary>
        /// Periodic check interval in milliseconds, used whenever timerLiveUpdate is re-armed after
        /// a check.
        /// </summary>
        private int m_currInterval;
        /// <summary>
        /// Delay in milliseconds between system-version checks while no conflict is found.
        /// </summary>
        private int m_LocalSystemCheckInterval;

        private System.Windows.Forms.NotifyIcon iconSystray;
        private System.Windows.Forms.ContextMenuStrip menuSystray;
        private System.Windows.Forms.ToolStripMenuItem openLiveUpdate;
        private System.Windows.Forms.ToolStripMenuItem closeLiveUpdate;
        private System.Windows.Forms.Timer timerLiveUpdate;
        private System.Windows.Forms.Timer timerCheckInterval;
        private System.Windows.Forms.Timer timerSystemVersion;
        private System.Windows.Forms.ToolStripMenuItem seEtterNyeOppdateringerToolStripMenuItem;
        private System.ComponentModel.IContainer components = null;

        public frmSystray()
        {
            try
            {
                InitializeComponent();

                m_Liveupdate = new LiveUpdateCom();
                m_Liveupdate.ResponseReady += new LiveUpdateCom.ResponseReadyDelegate(m_Liveupdate_ResponseReady);
                m_GarriLin = new MivaFen.GarriLin();
                m_isNewVersionAvailable = false;
                m_isEnforcedCheck = false;
                
                m_LicencedModules = new Dictionary<string, string>();

                m_currInterval = 10000;
                // initialiserer timer-verdi med tid før første innstilling leses fra inifil (LiveUpdate.xml)
                timerLiveUpdate.Interval = m_currInterval;

                // setter invertalet fra LiveUpdate.xml. Om null, settes til 24 timer
                try
                {
                    // UpdateInterval is in minutes, so 60 becomes 60 * 60 * 1000 = 3,600,000 ms;
                    // the timer keeps its 10-second first interval, and this value is applied only
                    // after the first response.
                    m_currInterval = m_Liveupdate.UpdateInterval * 60 * 1000;
                }
                catch
                {
                    // An interval that can't be read counts as none, so the rest is still set.
                    m_currInterval = 0;
                }
                if (m_currInterval == 0)
                {
                    m_currInterval = 24 * 60 * 60 * 1000;
                }

                // intervall hvert tiende minutt
                timerCheckInterval.Interval = 10 * 60 * 1000;

                // tidsintervall for sjekk mot systemversjon har ingen direkte utgangspunkt i forhold til timerLiveupdate.interval 
                // i praksis vil timerlive interval ofte trigges av en liveupdatecheck først (isbusychecking), og da utsettes systemversjon på nytt
                m_LocalSystemCheckInterval = 301 * 1000; // 1000 = 1 sekund

                // Overrides the designer's 60000, but the timer stays disabled; it first starts
                // after a check response, a failed manual check or p_StartGarriLin.
                timerSystemVersion.Interval = m_LocalSystemCheckInterval;
            }
            catch
            {
            }
        }
      
        private void frmSystray_Load(object sender, EventArgs e)
        {
            try
            {
                ShowInTaskbar = false;
                this.Hide();
                // Starts the first check 10 seconds after load, using the interval set in the
                // constructor.
                timerLiveUpdate.Enabled = true;
            }
            catch
            {
            }
        }

        private void frmSystray_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Hides the icon so it does not stay in the tray after the process ends.
            iconSystray.Visible = false;
        }

        /// <summary>
        /// Launches the client unless a check is pending, and first pushes the system-version check
        /// one hour out so no conflict warning appears right after the client starts.
        /// </summary>
        private void p_StartGarriLin()
        {
            try
            {
                if (!m_isBusyChecking)
                {
                    timerSystemVersion.Enabled = false;
                    // One hour is 3,600,000 ms; disabling and re-enabling restarts the countdown
                    // from zero.
                    timerSystemVersion.Interval = 1 * 60 * 60 * 1000;
                    timerSystemVersion.Enabled = true;

                    // Disposing the Process object releases only the handle; the started client
                    // keeps running.
                    using (System.Diagnostics.Process p = new System.Diagnostics.Process())
                    {
                        p.StartInfo.FileName = "GarriLinClient.exe";
                        p.StartInfo.UseShellExecute = false;
                        p.Start();
                    }
                }
            }
            catch (Exception e)
            {
                // The only place in the form where an error is shown to the user.
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Switches to the setup icon, shows a balloon and relabels and bolds the first menu item,
        /// which still runs p_StartGarriLin.
        /// </summary>
        private void p_NotifyUserOfNewVersion()
        {
            try
            {
                p_SetIconSetup();

                iconSystray.BalloonTipIcon = ToolTipIcon.Info;
                iconSystray.BalloonTipText = "Ny versjon av Pelbenor Økonomi er tilgjengelig";

                // A balloon is skipped while the context menu is open.
                if (!menuSystray.Visible)
                    iconSystray.ShowBalloonTip(29000);

                openLiveUpdate.Text = "Last ned ny versjon av Pelbenor Økonomi";
                openLiveUpdate.Font = new Font(openLiveUpdate.Font, FontStyle.Bold);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same as p_NotifyUserOfNewVersion but with a warning icon; raised when a licensed module
        /// is older than the system version.
        /// </summary>
        private void p_NotifyUserOfNewSystemVersion()
        {
            try
            {
                p_SetIconSetup();
                iconSystray.BalloonTipIcon = ToolTipIcon.Warning;
                iconSystray.BalloonTipText = "Systemet er oppdatert. Du bør laste ned ny versjon av Pelbenor Økonomi snarest";

                if (!menuSystray.Visible)
                {
                    iconSystray.ShowBalloonTip(29000);
                }
                openLiveUpdate.Text = "Last ned ny versjon av Pelbenor Økonomi";
                openLiveUpdate.Font = new Font(openLiveUpdate.Font, FontStyle.Bold);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Leaves the icon and menu unchanged; only the balloon is shown.
        /// </summary>
        private void p_NotifyAdministrator()
        {
            try
            {
                iconSystray.BalloonTipIcon = ToolTipIcon.Info;
                iconSystray.BalloonTipText = "Ny oppdatering av Pelbenor Økonomi tilgjengelig. Administrator bør oppdatere";

                if (!menuSystray.Visible)
                {
                    iconSystray.ShowBalloonTip(29000);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reached only for enforced checks; it resets the icon and shows a short 3-second balloon.
        /// </summary>
        private void p_NotifyNoUpdateAvailable()
        {
            try
            {
                p_SetIconNormal();
                iconSystray.BalloonTipIcon = ToolTipIcon.Info;
                iconSystray.BalloonTipText = "Ingen oppdateringer tilgjengelig. Du har allerede siste versjon av Pelbenor Økonomi";
                if (!menuSystray.Visible)
                {
                    iconSystray.ShowBalloonTip(3000);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Takes seconds, unlike m_currInterval, which is in milliseconds; disabling first restarts
        /// the countdown.
        /// </summary>
        private void p_SetLiveUpdateCheckInterval(int intervalSeconds)
        {
            try
            {
                timerLiveUpdate.Enabled = false;

                timerLiveUpdate.Interval = intervalSeconds * 1000;

                timerLiveUpdate.Enabled = true;
            }
            catch
            {

            }

        }

        /// <summary>
        /// Returns true when the system version is greater than the installed version of any
        /// licensed module that has a version entry; any exception gives false, so a failure never
        /// raises a warning.
        /// </summary>
        private bool p_IsLocalSystemConflict()
        {
            try
            {
                string systemVersion = m_Liveupdate.SystemVersion;

                // henter lisensinformasjon om tilgjengelige moduler
                if (m_LicencedModules.Count == 0)
                    m_LicencedModules = m_Liveupdate.GetModulesFromLicense();

                // Hente verdier for alle installerte komponenter - om rutinene finnes
                Dictionary<string, string> moduleVersions = m_Liveupdate.GetModuleVersions();

                foreach (string module in m_LicencedModules.Keys)
                {
                    // License keys are looked up with an "M" prefix, so key "12" is found as
                    // "M12"; modules without an entry are skipped.
                    string mod = "M" + module;
                    if (!moduleVersions.ContainsKey(mod))
                        continue;

                    string modVersion = moduleVersions[mod];
                    VersionNumber currentVersion = new VersionNumber(modVersion);
                    VersionNumber systemVer = new VersionNumber(systemVersion);

                    // The first lagging module ends the loop; the remaining modules are not
                    // compared.
                    if (systemVer > currentVersion)               
                    {
                        return true;
                    }
                }              
                return false;
            }
            catch
            {
                return false;
            }
        }
      
        #region ikoner og tekst
        private void p_SetIconSetup()
        {
            try
            {
                iconSystray.Icon = Resource1.v3_setupready;
                iconSystray.Text = "Pelbenor Økonomi - nye oppdateringer klare til nedlasting";

            }
            catch
            {

            }

        }

        private void p_SetIconBusy()
        {
            try
            {
                iconSystray.Icon = Resource1.v3_busy;
                iconSystray.Text = "Pelbenor Økonomi - ser etter nye oppdateringer";
            }
            catch
            {
            }
        }

        private void p_SetIconNormal()
        {
            try
            {
                iconSystray.Text = "Pelbenor Økonomi LiveUpdate";
                iconSystray.Icon = Resource1.v3_normal;
            }
            catch
            {
            }
        }
        #endregion

        /// <summary>
        /// Success means a new version exists. Otherwise a non-admin user with AdminShouldUpdate
        /// gets the administrator balloon even on a periodic check, and in every other case "no
        /// updates" appears only on an enforced check.
        /// </summary>
        private void m_Liveupdate_ResponseReady(bool Success)
        {
            try
            {
                m_isBusyChecking = false;

                // Resets the busy icon first; p_NotifyUserOfNewVersion then replaces it with the
                // setup icon.
                p_SetIconNormal();

                if (Success)
                {
                    m_isNewVersionAvailable = true;
                    p_NotifyUserOfNewVersion();
                }

                else
                {
                    m_isNewVersionAvailable = false;
                    if (!m_Liveupdate.UserIsAdmin)

                    {
                        if (m_Liveupdate.AdminShouldUpdate)
                        {
                            p_NotifyAdministrator();
                        }
                        else if (m_isEnforcedCheck)
                            p_NotifyNoUpdateAvailable();
                    }
                    else
                    {
                        if (m_isEnforcedCheck)
                            p_NotifyNoUpdateAvailable();
                    }
                }
                // The tick and the manual check both disable the timer, so this branch normally
                // runs and re-arms it at the configured interval.
                if (!timerLiveUpdate.Enabled)
                {
                    timerLiveUpdate.Interval = m_currInterval;
                    timerLiveUpdate.Enabled = true;
                }
                timerLiveUpdate.Enabled = true;

                // Refreshes the license list before the system-version check below uses it.
                m_LicencedModules = m_Liveupdate.GetModulesFromLicense();

                // etter at installasjonsfilene er sjekket, skal systemversjon sjekkes
                timerSystemVersion.Enabled = false;
                // Re-arms the system check 301 s after every response, which also cancels any
                // one-hour delay set by p_StartGarriLin.
                timerSystemVersion.Interval = m_LocalSystemCheckInterval;
                timerSystemVersion.Enabled = true;

                // Cleared last, because the branches above read it.
                m_isEnforcedCheck = false;
            }
            catch
            {
                // Restores the flags and the timer but keeps whatever interval the timer already
                // had.
                m_isBusyChecking = false;
                m_isEnforcedCheck = false;
                timerLiveUpdate.Enabled = true;
            }
          
        }

        #region form event

        private void closeLiveUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                // Exiting closes the form, and FormClosing removes the tray icon.
                Application.Exit();
            }
            catch
            {
            }
        }
        private void openLiveUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                p_StartGarriLin();
            }
            catch
            {
            }
        }
        private void iconSystray_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                p_StartGarriLin();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Starts a check on demand; m_isEnforcedCheck makes ResponseReady also report the "no
        /// updates" outcome.
        /// </summary>
        private void seEtterNyeOppdateringerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Both timers are stopped so that a periodic check or a system warning cannot run
                // during the manual check. ResponseReady, or the catch below, restarts them.
                timerSystemVersion.Enabled = false;
                timerLiveUpdate.Enabled = false;
                m_isEnforcedCheck = true;

                p_SetIconBusy();
                m_isBusyChecking = true;
                // The result arrives later through ResponseReady; until then the busy icon and
                // flags stay set.
                m_Liveupdate.ExistNewVersion();
            }
            catch
            {
                // A check that throws raises no ResponseReady, so what it would restart is
                // restarted here.
                m_isBusyChecking = false;
                m_isEnforcedCheck = false;
                p_SetIconNormal();
                timerLiveUpdate.Interval = m_currInterval;
                timerLiveUpdate.Enabled = true;
                timerSystemVersion.Enabled = true;
            }
        }
        private void iconSystray_BalloonTipClicked(object sender, EventArgs e)
        {
            try
            {
                p_StartGarriLin();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Closes the context menu without any other action.
        /// </summary>
        private void avbrytToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                menuSystray.Close();
            }
            catch
            {
            }
        }
        #endregion

        /// <summary>
        /// The timer is disabled until ResponseReady, or a check that throws, re-enables it, so a
        /// slow check is never started a second time on top of a pending one.
        /// </summary>
        private void timerLiveUpdate_Tick(object sender, EventArgs e)
        {
            try
            {
                p_SetIconBusy();
                timerLiveUpdate.Enabled = false;
                m_isBusyChecking = true;
                // Its result arrives through ResponseReady, which re-enables this timer.
                m_Liveupdate.ExistNewVersion();
            }
            catch
            {
                // A check that throws raises no ResponseReady: the updater is freed and the check
                // re-armed at the configured interval here.
                m_isBusyChecking = false;
                p_SetIconNormal();
                timerLiveUpdate.Interval = m_currInterval;
                timerLiveUpdate.Enabled = true;
            }
        }

        private void timerCheckInterval_Tick(object sender, EventArgs e)
        {
            try
            {
                // Every ten minutes, so a changed interval setting takes effect without a restart.
                p_CheckInterval();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Rereads the interval in minutes, for example 30 becomes 1,800,000 ms. It is applied only
        /// when changed and positive, so zero keeps the current value here, unlike the
        /// constructor's 24-hour fallback.
        /// </summary>
        private void p_CheckInterval()
        {
            try
            {
                int ix = m_Liveupdate.UpdateInterval;
                ix = ix * 60 * 1000;

                // hvis intervall endres til samme som ovenfor, not result
                if (ix != m_currInterval && ix > 0)
                {
                    m_currInterval = ix;
                    timerLiveUpdate.Interval = m_currInterval;
                    // Toggling a running timer restarts its countdown at the new interval; a
                    // disabled timer is re-armed later by ResponseReady.
                    if (timerLiveUpdate.Enabled)
                    {
                        timerLiveUpdate.Enabled = false;
                        timerLiveUpdate.Enabled = true;
                    }
                }
            }
            catch
            {

            }
        }

        private void timerSystemVersion_Tick(object sender, EventArgs e)
        {
            try
            {
                if (p_IsLocalSystemConflict())
                {
                    // After a conflict the timer stays off, so the warning is not repeated until a
                    // response or p_StartGarriLin enables it again.
                    timerSystemVersion.Enabled = false;
                    p_NotifyUserOfNewSystemVersion();
                }
                else
                {
                    timerSystemVersion.Enabled = false;
                    // Restores the 301-second interval, replacing the one-hour value set in
                    // p_StartGarriLin.
                    timerSystemVersion.Interval = m_LocalSystemCheckInterval;
                    timerSystemVersion.Enabled = true;
                }
            }
            catch
            {

            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // The container owns the icon, menu and all three timers, so they are disposed
                // here.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Only timerCheckInterval is enabled here; timerLiveUpdate starts in Load and
        /// timerSystemVersion after the first response.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSystray));
            this.iconSystray = new System.Windows.Forms.NotifyIcon(this.components);
            this.menuSystray = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.openLiveUpdate = new System.Windows.Forms.ToolStripMenuItem();
            this.seEtterNyeOppdateringerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeLiveUpdate = new System.Windows.Forms.ToolStripMenuItem();
            this.timerLiveUpdate = new System.Windows.Forms.Timer(this.components);
            this.timerCheckInterval = new System.Windows.Forms.Timer(this.components);
            this.timerSystemVersion = new System.Windows.Forms.Timer(this.components);
            this.menuSystray.SuspendLayout();
            this.SuspendLayout();
            // 
            // iconSystray
            // 
            this.iconSystray.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.iconSystray.BalloonTipText = "Ny versjon av Pelbenor Økonomi er tilgjengelig";
            this.iconSystray.BalloonTipTitle = "Pelbenor Økonomi";
            this.iconSystray.ContextMenuStrip = this.menuSystray;
            this.iconSystray.Icon = ((System.Drawing.Icon)(resources.GetObject("iconSystray.Icon")));
            this.iconSystray.Text = "Pelbenor Økonomi LiveUpdate";
            this.iconSystray.Visible = true;
            this.iconSystray.BalloonTipClicked += new System.EventHandler(this.iconSystray_BalloonTipClicked);
            this.iconSystray.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.iconSystray_MouseDoubleClick);
            // 
            // menuSystray
            // 
            this.menuSystray.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openLiveUpdate,
            this.seEtterNyeOppdateringerToolStripMenuItem,
            this.closeLiveUpdate});
            this.menuSystray.Name = "menuSystray";
            this.menuSystray.Size = new System.Drawing.Size(214, 70);
            // 
            // openLiveUpdate
            // 
            this.openLiveUpdate.Name = "openLiveUpdate";
            this.openLiveUpdate.Size = new System.Drawing.Size(213, 22);
            this.openLiveUpdate.Text = "Åpne LiveUpdate";
            this.openLiveUpdate.Click += new System.EventHandler(this.openLiveUpdate_Click);
            // 
            // seEtterNyeOppdateringerToolStripMenuItem
            // 
            this.seEtterNyeOppdateringerToolStripMenuItem.Name = "seEtterNyeOppdateringerToolStripMenuItem";
            this.seEtterNyeOppdateringerToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
            this.seEtterNyeOppdateringerToolStripMenuItem.Text = "Se etter nye oppdateringer";
            this.seEtterNyeOppdateringerToolStripMenuItem.Click += new System.EventHandler(this.seEtterNyeOppdateringerToolStripMenuItem_Click);
            // 
            // closeLiveUpdate
            // 
            this.closeLiveUpdate.Name = "closeLiveUpdate";
            this.closeLiveUpdate.Size = new System.Drawing.Size(213, 22);
            this.closeLiveUpdate.Text = "Avslutt LiveUpdate";
            this.closeLiveUpdate.Click += new System.EventHandler(this.closeLiveUpdate_Click);
            // 
            // timerLiveUpdate
            // 
            this.timerLiveUpdate.Interval = 10000;
            this.timerLiveUpdate.Tick += new System.EventHandler(this.timerLiveUpdate_Tick);
            // 
            // timerCheckInterval
            // 
            this.timerCheckInterval.Enabled = true;
            this.timerCheckInterval.Interval = 600000;
            this.timerCheckInterval.Tick += new System.EventHandler(this.timerCheckInterval_Tick);
            // 
            // timerSystemVersion
            // 
            this.timerSystemVersion.Interval = 60000;
            this.timerSystemVersion.Tick += new System.EventHandler(this.timerSystemVersion_Tick);
            // 
            // frmSystray
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(280, 22);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSystray";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Pelbenor Økonomi Live Update";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.frmSystray_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmSystray_FormClosing);
            this.menuSystray.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

    }
}
