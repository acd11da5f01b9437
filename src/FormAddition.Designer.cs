namespace IxroTor
{
    partial class FormAddition
    {
        /// <summary>
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown numUpDownHeightNumber;
        private System.Windows.Forms.NumericUpDown numUpDownHeightDefinition;
        private System.Windows.Forms.Button btnHeightNumber;
        private System.Windows.Forms.Button btnHeightDefinition;
        private System.Windows.Forms.Button btnNumberLocation;
        private System.Windows.Forms.ToolTip toolTip1;

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.btnHeightNumber = new System.Windows.Forms.Button();
			this.numUpDownHeightNumber = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.numUpDownHeightDefinition = new System.Windows.Forms.NumericUpDown();
			this.btnHeightDefinition = new System.Windows.Forms.Button();
			this.btnNumberLocation = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.tableLayoutPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numUpDownHeightNumber)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numUpDownHeightDefinition)).BeginInit();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Single;
			this.tableLayoutPanel1.ColumnCount = 3;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 70F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 60F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30F));
			this.tableLayoutPanel1.Controls.Add(this.btnHeightNumber, 2, 0);
			this.tableLayoutPanel1.Controls.Add(this.numUpDownHeightNumber, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.label2, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.label3, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.numUpDownHeightDefinition, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.btnHeightDefinition, 2, 1);
			this.tableLayoutPanel1.Controls.Add(this.btnNumberLocation, 2, 2);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 3;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 30F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 30F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 40F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(200, 150);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// btnHeightNumber
			// 
			this.btnHeightNumber.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.btnHeightNumber.FlatAppearance.BorderSize = 0;
			this.btnHeightNumber.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Green;
			this.btnHeightNumber.FlatAppearance.MouseOverBackColor = System.Drawing.Color.LightGreen;
			this.btnHeightNumber.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnHeightNumber.Image = global::IxroTor.Properties.Resources.applyIcon24;
			this.btnHeightNumber.Location = new System.Drawing.Point(161, 5);
			this.btnHeightNumber.Name = "btnHeightNumber";
			this.btnHeightNumber.Size = new System.Drawing.Size(35, 35);
			this.btnHeightNumber.TabIndex = 7;
			this.toolTip1.SetToolTip(this.btnHeightNumber, "Применить выбранный размер номеров точек");
			this.btnHeightNumber.UseVisualStyleBackColor = true;
			this.btnHeightNumber.Click += new System.EventHandler(this.btnHeightNumber_Click);
			// 
			// numUpDownHeightNumber
			// 
			this.numUpDownHeightNumber.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.numUpDownHeightNumber.DecimalPlaces = 1;
			this.numUpDownHeightNumber.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.numUpDownHeightNumber.Location = new System.Drawing.Point(105, 12);
			this.numUpDownHeightNumber.Maximum = new decimal(new int[] {
            5,
            0,
            0,
            0});
			this.numUpDownHeightNumber.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numUpDownHeightNumber.Name = "numUpDownHeightNumber";
			this.numUpDownHeightNumber.Size = new System.Drawing.Size(44, 20);
			this.numUpDownHeightNumber.TabIndex = 4;
			this.numUpDownHeightNumber.Value = new decimal(new int[] {
			3,
			0,
			0,
            0});
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(4, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(89, 26);
			this.label1.TabIndex = 1;
			this.label1.Text = "Размер номеров точек";
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(4, 53);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(89, 26);
			this.label2.TabIndex = 1;
			this.label2.Text = "Размер обозначений";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.tableLayoutPanel1.SetColumnSpan(this.label3, 2);
			this.label3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label3.Location = new System.Drawing.Point(4, 89);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(150, 60);
			this.label3.TabIndex = 2;
			this.label3.Text = "В выделенных врезках\r\nпересчитать расположение\r\nномеров по их масштабу";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// numUpDownHeightDefinition
			// 
			this.numUpDownHeightDefinition.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.numUpDownHeightDefinition.DecimalPlaces = 1;
			this.numUpDownHeightDefinition.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.numUpDownHeightDefinition.Location = new System.Drawing.Point(105, 56);
			this.numUpDownHeightDefinition.Maximum = new decimal(new int[] {
            5,
            0,
            0,
            0});
			this.numUpDownHeightDefinition.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numUpDownHeightDefinition.Name = "numUpDownHeightDefinition";
			this.numUpDownHeightDefinition.Size = new System.Drawing.Size(44, 20);
			this.numUpDownHeightDefinition.TabIndex = 5;
			this.numUpDownHeightDefinition.Value = new decimal(new int[] {
			3,
			0,
			0,
            0});
			// 
			// btnHeightDefinition
			// 
			this.btnHeightDefinition.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.btnHeightDefinition.FlatAppearance.BorderSize = 0;
			this.btnHeightDefinition.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Green;
			this.btnHeightDefinition.FlatAppearance.MouseOverBackColor = System.Drawing.Color.LightGreen;
			this.btnHeightDefinition.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnHeightDefinition.Image = global::IxroTor.Properties.Resources.applyIcon24;
			this.btnHeightDefinition.Location = new System.Drawing.Point(161, 49);
			this.btnHeightDefinition.Name = "btnHeightDefinition";
			this.btnHeightDefinition.Size = new System.Drawing.Size(35, 35);
			this.btnHeightDefinition.TabIndex = 7;
			this.toolTip1.SetToolTip(this.btnHeightDefinition, "Применить");
			this.btnHeightDefinition.UseVisualStyleBackColor = true;
			this.btnHeightDefinition.Click += new System.EventHandler(this.btnHeightDefinition_Click);
			// 
			// btnNumberLocation
			// 
			this.btnNumberLocation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.btnNumberLocation.FlatAppearance.BorderSize = 0;
			this.btnNumberLocation.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Green;
			this.btnNumberLocation.FlatAppearance.MouseOverBackColor = System.Drawing.Color.LightGreen;
			this.btnNumberLocation.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnNumberLocation.Image = global::IxroTor.Properties.Resources.applyIcon24;
			this.btnNumberLocation.Location = new System.Drawing.Point(161, 101);
			this.btnNumberLocation.Name = "btnNumberLocation";
			this.btnNumberLocation.Size = new System.Drawing.Size(35, 35);
			this.btnNumberLocation.TabIndex = 7;
			this.toolTip1.SetToolTip(this.btnNumberLocation, "Применить");
			this.btnNumberLocation.UseVisualStyleBackColor = true;
			this.btnNumberLocation.Click += new System.EventHandler(this.btnNumberLocation_Click);
			// 
			// FormAddition
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(200, 150);
			this.Controls.Add(this.tableLayoutPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormAddition";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Дополнительно";
			this.TopMost = true;
			this.Shown += new System.EventHandler(this.FormAddition_Shown);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numUpDownHeightNumber)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numUpDownHeightDefinition)).EndInit();
			this.ResumeLayout(false);

        }

        #endregion
    }
}
