/*
 * A small borderless, always-on-top toolbar form that ends a map editing session for a MyTask. The
 * constructor stops the task's running action. Save closes the task's site, wraps the map file in
 * a ClassMap and stores it into the AppComHelper.MSF slot chosen by the view (vp) and the task's
 * typemap, then saves and deletes the file. Cancel closes the site and deletes the temporary map
 * file. Closing is refused unless one of those two buttons ran; once closed, the form sets the
 * task's tab index for the view, restarts the task's action and disposes itself, while the
 * settings button toggles a FormAddition panel.
 */
using System;
using System.Windows.Forms;
using MainDll.MP;
using System.Drawing;
using System.Runtime.InteropServices;

namespace IxroTor
{
    public partial class FrmDraftSave : Form
    {
        [DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
        static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
        public enum DeviceCap
        {
            VERTRES = 10,
            DESKTOPVERTRES = 117,
            LOGPIXELSY = 90,
        }
        /// <summary>
        /// Stays true until Save or Cancel runs, and FormClosing copies it into e.Cancel, so any
        /// other close request is refused while the form is still hidden.
        /// </summary>
        private bool cancel = true;
        private AppComHelper.VP vp = (AppComHelper.VP)(-1);
        private FormAddition frmAdd;
        private MyTask myTask;
        /// <summary>
        /// Copied once in the constructor; later changes to myTask.HMap are not seen by Save or
        /// Cancel.
        /// </summary>
        private int HMap;
        private DraftMP dmp;
        /// <summary>
        /// dmp is optional; without it, or when it was not created, Save skips the point-type step.
        /// </summary>
        public FrmDraftSave(MyTask myTask, AppComHelper.VP vp, DraftMP dmp = null)
        {
            InitializeComponent();
            this.myTask = myTask;
            HMap = this.myTask.HMap;
            this.vp = vp;
            this.dmp = dmp;
            // Any running map action is stopped here; FormClosed starts one again through
            // StartAction.
            if (myTask.FAction != null)
                myTask.FAction.Quit();
        }
        /// <summary>
        /// The site is closed and HSite zeroed before the map is wrapped; ClassMap gets the map's
        /// path joined with the name of its classifier. Any exception is logged under "CmSave" and
        /// the form still closes.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                MapAccess.mapCloseSiteForMap(HMap, myTask.HSite);
                myTask.HSite = 0;
                var mm = new MainDll.general.ClassMap(myTask.typemap, 0, MapAccess.netGetMapPath(HMap) + MapAccess.netGetRscName(MapAccess.mapGetRscIdent(HMap, HMap)));
                // For a newly created draft, its point type is passed to the matching view before
                // the map is stored; Zones has no such step.
                if (dmp != null && dmp.isCreate)
                {
                    if (vp == AppComHelper.VP.Ground)
                        AppComHelper.MSF.Ground.SetPointType(dmp.PointNT);
                    else if (vp == AppComHelper.VP.TechPlan)
                        AppComHelper.MSF.TechPlan.SetPointType(dmp.PointNT);
                    else if (vp == AppComHelper.VP.Zone)
                        AppComHelper.MSF.Zone.SetPointType(dmp.PointNT);
                }
                // A typemap not listed for the view assigns nothing, yet Save and DeleteFile still
                // run.
                if (vp == AppComHelper.VP.Ground)
                {
                    if (myTask.typemap == "draft") AppComHelper.MSF.Ground.Draft = mm;
                    if (myTask.typemap == "schema") AppComHelper.MSF.Ground.Schema = mm;
                    if (myTask.typemap == "geodesic") AppComHelper.MSF.Ground.Geodesic = mm;
                    if (myTask.typemap == "other") AppComHelper.MSF.Ground.Redistribution = mm;
                    if (myTask.typemap == "srzuOnKPT") AppComHelper.MSF.Ground.SRZUonKPT = mm;
                    AppComHelper.MSF.Ground.Save();
                }
                else if (vp == AppComHelper.VP.TechPlan)
                {
                    if (myTask.typemap == "draft") AppComHelper.MSF.TechPlan.Draft = mm;
                    if (myTask.typemap == "schema") AppComHelper.MSF.TechPlan.Schema = mm;
                    if (myTask.typemap == "geodesic") AppComHelper.MSF.TechPlan.Geodesic = mm;
                    AppComHelper.MSF.TechPlan.Save();
                }
                else if (vp == AppComHelper.VP.Zone)
                {
                    if (myTask.typemap == "draft") AppComHelper.MSF.Zone.Draft = mm;
                    AppComHelper.MSF.Zones.Save();
                }
                else if (vp == AppComHelper.VP.Zones)
                {
                    if (myTask.typemap == "draft") AppComHelper.MSF.Zones.Draft = mm;
                    AppComHelper.MSF.Zones.Save();
                }
                // The file behind mm is removed only after the view's Save has returned.
                mm.DeleteFile();
            }
            catch (Exception ex)
            {
                AppComHelper.MSF.WriteError("CmSave", ex, false);
            }
            cancel = false;
            Close();
        }
        /// <summary>
        /// Drops the edits: after the site closes, the temporary map file for this typemap is
        /// deleted from MSF.TempPath and nothing is stored.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            MapAccess.mapCloseSiteForMap(HMap, myTask.HSite);
            MPLF.MapDeleteFile(AppComHelper.MSF.TempPath, myTask.typemap);
            myTask.HSite = 0;
            cancel = false;
            Close();
        }
        /// <summary>
        /// Runs before every close attempt; the settings panel is closed and released first so it
        /// does not outlive this form.
        /// </summary>
        private void FrmDraftSave_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (frmAdd != null)
            {
                frmAdd.Close();
                frmAdd.Dispose();
                frmAdd = null;
            }
            this.Visible = false;
            e.Cancel = cancel;
        }
        /// <summary>
        /// Tab indexes per view are TechPlan and Zone 8, Ground 7, Zones 2; any other vp leaves the
        /// index as it was. StartAction resumes what the constructor quit.
        /// </summary>
        private void FrmDraftSave_FormClosed(object sender, FormClosedEventArgs e)
        {
            switch (vp)
            {
                case AppComHelper.VP.TechPlan: myTask.FormTabControlIndex = 8; break;
                case AppComHelper.VP.Ground: myTask.FormTabControlIndex = 7; break;
                case AppComHelper.VP.Zone: myTask.FormTabControlIndex = 8; break;
                case AppComHelper.VP.Zones: myTask.FormTabControlIndex = 2; break;
            }
            myTask.StartAction();
            this.Dispose();
        }
        private int GetDPI()
        {
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                // получаем разрешение в точках на дюйм
                return GetDeviceCaps(graphics.GetHdc(), (int)DeviceCap.LOGPIXELSY);
            }
        }
        private int MKMINPIX => (int)Math.Round(25400.0 / GetDPI());

        /// <summary>
        /// Toggle: when no live panel exists, one opens at this form's right edge (Location.X +
        /// Width) and the button turns light blue; otherwise the panel is closed, released and the
        /// button gets the table's colour back.
        /// </summary>
        private void btnSetting_Click(object sender, EventArgs e)
        {
            if (frmAdd == null || frmAdd.IsDisposed)
            {
                btnSetting.BackColor = Color.LightBlue;
                Point p = this.Location;
                p.X += Width;
                frmAdd = new FormAddition(p, myTask);
                frmAdd.Show();
            }
            else
            {
                btnSetting.BackColor = tableLayoutPanel2.BackColor;
                frmAdd.Close();
                frmAdd.Dispose();
                frmAdd = null;
            }
        }

        /// <summary>
        /// Restores the 50x150 designer size once the form appears, matching one column of three
        /// buttons.
        /// </summary>
        private void FrmDraftSave_Shown(object sender, EventArgs e)
        {
            this.Size = new Size(50, 150);
        }
    }
}
