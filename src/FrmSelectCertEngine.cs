/*
 * Shows a list of certificates, one row per certificate with a name taken from the subject plus
 * start and end dates, and lets the user pick exactly one. The constructor builds three columns,
 * fills the rows from the array and sizes the form. The Shown handler clears the selection, so the
 * select button stays disabled until SelectionChanged sees a single row. Selecting, by button or
 * double-click, stores the chosen certificate in Cert, can write its subject to the registry, and
 * closes the form with DialogResult.OK.
 */
namespace IxroTor
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Security;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Windows.Forms;

    public class FrmSelectCertEngine : Form
    {
        /// <summary>
        /// Set only by btnSelect_Click; it stays null when the form is closed with the exit button.
        /// </summary>
        public X509Certificate2 Cert;
        private X509Certificate2[] certs;
        private IContainer components;
        private List<int> ListEngID = new List<int>();
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private Button btnSelect;
        private Button btnExit;
        private CheckBox checkBoxDefault;
        private DataGridView dGVEngines;

        public FrmSelectCertEngine(X509Certificate2[] certs)
        {
            this.InitializeComponent();
            this.certs = certs;
            // Fill weights split the width 60/20/20 between the name, start date and end date
            // cells that RangeRowsEngines adds to each row.
            this.dGVEngines.Columns.AddRange( new DataGridViewTextBoxColumn { FillWeight = 60f }, new DataGridViewTextBoxColumn { FillWeight = 20f }, new DataGridViewTextBoxColumn { FillWeight = 20f } );
            // Kept disabled until dGVEngines_SelectionChanged sees exactly one selected row.
            this.btnSelect.Enabled = false;
            if (certs != null)
            {
                this.fillDGVEngines();
                // Height grows by 22 per row, up to 10 rows: 3 rows give 97 + 66 = 163, and 15
                // rows are capped at 10 for 317. With a null array the designer height is kept.
                int num = (this.dGVEngines.Rows.Count < 10) ? this.dGVEngines.Rows.Count : 10;
                base.Height = 97 + (num * 22);
            }
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            base.Close();
        }

        private void btnSelect_Click(object sender, EventArgs e)
        {
            // The row index is used directly as an index into certs. That holds because rows are
            // added in array order and fillDGVEngines disables sorting.
            if ((this.dGVEngines.SelectedRows != null) && (this.dGVEngines.SelectedRows.Count == 1))
            {
                this.Cert = this.certs[this.dGVEngines.SelectedRows[0].Index];
                if (this.checkBoxDefault.Checked)
                {
                    // The subject string is stored under the name ENGINE through SetSetting; the
                    // checkbox only takes effect on a successful selection.
                    this.SetSetting("ENGINE", this.Cert.Subject);
                }
                base.DialogResult = System.Windows.Forms.DialogResult.OK;
                base.Close();
            }
            else
            {
                // Reached when not exactly one row is selected; the form stays open.
                MessageBox.Show("Выберите Кадастрового инженера из списка");
            }
        }

        private void dGVEngines_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // Double-click reuses the select path, so it gets the same single-row check and the
            // same closing.
            this.btnSelect_Click(sender, e);
        }

        private void dGVEngines_SelectionChanged(object sender, EventArgs e)
        {
            this.btnSelect.Enabled = (this.dGVEngines.SelectedRows != null) && (this.dGVEngines.SelectedRows.Count == 1);
        }

        private void fillDGVEngines()
        {
            // Clearing first keeps rows from doubling if the grid is filled again.
            this.dGVEngines.Rows.Clear();
            DataGridViewRow[] rowArray = this.RangeRowsEngines();
            // RangeRowsEngines returns null for an empty array, so no rows are added then.
            if (rowArray != null)
            {
                this.dGVEngines.Rows.AddRange(rowArray);
            }
            this.dGVEngines.RowHeadersVisible = false;
            this.dGVEngines.ColumnHeadersVisible = false;
            this.dGVEngines.ReadOnly = true;
            this.dGVEngines.MultiSelect = false;
            this.dGVEngines.AllowUserToAddRows = false;
            this.dGVEngines.AllowUserToDeleteRows = false;
            this.dGVEngines.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dGVEngines.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // With sorting disabled, row order stays equal to the certs array order, which
            // btnSelect_Click relies on.
            for (int i = 0; i < this.dGVEngines.Columns.Count; i++)
            {
                this.dGVEngines.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
            }
        }

        private void FrmSelectCertEngine_Shown(object sender, EventArgs e)
        {
            // Clearing any initial selection raises SelectionChanged, which disables btnSelect, so
            // the user must pick a row explicitly.
            this.dGVEngines.ClearSelection();
        }

        private void InitializeComponent()
        {
            DataGridViewCellStyle style = new DataGridViewCellStyle();
            DataGridViewCellStyle style2 = new DataGridViewCellStyle();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.dGVEngines = new DataGridView();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.btnExit = new Button();
            this.btnSelect = new Button();
            this.checkBoxDefault = new CheckBox();
            this.tableLayoutPanel1.SuspendLayout();
            ((ISupportInitialize) this.dGVEngines).BeginInit();
            this.tableLayoutPanel2.SuspendLayout();
            base.SuspendLayout();
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel1.Controls.Add(this.dGVEngines, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 1);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 50f));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
            this.tableLayoutPanel1.Size = new Size(623, 157);
            this.tableLayoutPanel1.TabIndex = 0;
            style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            style.BackColor = SystemColors.Control;
            style.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            style.ForeColor = SystemColors.WindowText;
            style.SelectionBackColor = SystemColors.Highlight;
            style.SelectionForeColor = SystemColors.HighlightText;
            style.WrapMode = DataGridViewTriState.True;
            this.dGVEngines.ColumnHeadersDefaultCellStyle = style;
            this.dGVEngines.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            style2.Alignment = DataGridViewContentAlignment.MiddleLeft;
            style2.BackColor = SystemColors.Window;
            style2.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            style2.ForeColor = SystemColors.ControlText;
            style2.SelectionBackColor = SystemColors.Highlight;
            style2.SelectionForeColor = SystemColors.HighlightText;
            style2.WrapMode = DataGridViewTriState.False;
            this.dGVEngines.DefaultCellStyle = style2;
            this.dGVEngines.Dock = DockStyle.Fill;
            this.dGVEngines.Location = new Point(3, 3);
            this.dGVEngines.MultiSelect = false;
            this.dGVEngines.Name = "dGVEngines";
            this.dGVEngines.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dGVEngines.Size = new Size(617, 101);
            this.dGVEngines.TabIndex = 4;
            this.dGVEngines.CellDoubleClick += new DataGridViewCellEventHandler(this.dGVEngines_CellDoubleClick);
            this.dGVEngines.SelectionChanged += new EventHandler(this.dGVEngines_SelectionChanged);
            this.tableLayoutPanel2.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
            this.tableLayoutPanel2.ColumnCount = 3;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100f));
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            this.tableLayoutPanel2.Controls.Add(this.btnExit, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.btnSelect, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.checkBoxDefault, 0, 0);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Location = new Point(3, 110);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel2.Size = new Size(617, 44);
            this.tableLayoutPanel2.TabIndex = 1;
            this.btnExit.Anchor = AnchorStyles.None;
            this.btnExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnExit.Location = new Point(442, 9);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new Size(90, 26);
            this.btnExit.TabIndex = 1;
            this.btnExit.Text = "Выход";
            this.btnExit.UseVisualStyleBackColor = true;
            this.btnExit.Click += new EventHandler(this.btnExit_Click);
            this.btnSelect.Anchor = AnchorStyles.None;
            this.btnSelect.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnSelect.Location = new Point(185, 9);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new Size(90, 26);
            this.btnSelect.TabIndex = 0;
            this.btnSelect.Text = "Выбрать";
            this.btnSelect.UseVisualStyleBackColor = true;
            this.btnSelect.Click += new EventHandler(this.btnSelect_Click);
            this.checkBoxDefault.Anchor = AnchorStyles.None;
            this.checkBoxDefault.AutoSize = true;
            this.checkBoxDefault.CheckAlign = ContentAlignment.TopCenter;
            this.checkBoxDefault.Location = new Point(10, 6);
            this.checkBoxDefault.Name = "checkBoxDefault";
            this.checkBoxDefault.Size = new Size(82, 31);
            this.checkBoxDefault.TabIndex = 3;
            this.checkBoxDefault.Text = "по умолчанию";
            this.checkBoxDefault.UseVisualStyleBackColor = true;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(623, 157);
            base.ControlBox = false;
            base.Controls.Add(this.tableLayoutPanel1);
            base.Name = "FrmSelectCertEngine";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Выберите кадастрового инженера";
            base.Shown += new EventHandler(this.FrmSelectCertEngine_Shown);
            this.tableLayoutPanel1.ResumeLayout(false);
            ((ISupportInitialize) this.dGVEngines).EndInit();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            base.ResumeLayout(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds one row per certificate: the name from MPLF.GetCertFIO on the subject, then
        /// NotBefore and NotAfter as short dates. It returns null rather than an empty array when
        /// certs is empty, and a null certs would throw in the foreach, which the constructor
        /// guards against.
        /// </summary>
        private DataGridViewRow[] RangeRowsEngines()
        {
            List<DataGridViewRow> list = new List<DataGridViewRow>();
            foreach (X509Certificate2 certificate in this.certs)
            {
                DataGridViewRow item = new DataGridViewRow();
                item.Cells.AddRange( new DataGridViewTextBoxCell { Value = MPLF.GetCertFIO(certificate.Subject) }, new DataGridViewTextBoxCell { Value = certificate.NotBefore.ToShortDateString() }, new DataGridViewTextBoxCell { Value = certificate.NotAfter.ToShortDateString() } );
                // Certificates that end within the next month are tinted. The later check
                // overwrites this with red once the end date has passed, so one that ended
                // yesterday ends up red.
                if (certificate.NotAfter < DateTime.Now.AddMonths(1))
                {
                    item.DefaultCellStyle.BackColor = Color.LightSeaGreen;
                }
                if (certificate.NotAfter < DateTime.Now)
                {
                    item.DefaultCellStyle.BackColor = Color.Red;
                }
                list.Add(item);
            }
            if (list.Count > 0)
            {
                return list.ToArray();
            }
            return null;
        }

        private void SetSetting(string SettingName, object Setting)
        {
            // CreateSubKey opens the key under HKEY_LOCAL_MACHINE if it exists and creates it
            // otherwise.
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\AS-KI");
            Microsoft.Win32.RegistryValueKind valueKind = Microsoft.Win32.RegistryValueKind.Unknown;
            // The value kind follows the runtime type: string, int and byte[] map to String, DWord
            // and Binary, and any other type is passed with Unknown.
            if (Setting.GetType() == typeof(string))
            {
                valueKind = Microsoft.Win32.RegistryValueKind.String;
            }
            if (Setting.GetType() == typeof(int))
            {
                valueKind = Microsoft.Win32.RegistryValueKind.DWord;
            }
            if (Setting.GetType() == typeof(byte[]))
            {
                valueKind = Microsoft.Win32.RegistryValueKind.Binary;
            }
            key.SetValue(SettingName, Setting, valueKind);
        }
    }
}
