using System;

namespace MelteRio
{
    public partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code



        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cbComPort = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.gbMode = new System.Windows.Forms.GroupBox();
            this.rbPolling = new System.Windows.Forms.RadioButton();
            this.rbStandard = new System.Windows.Forms.RadioButton();
            this.gbPollingMode = new System.Windows.Forms.GroupBox();
            this.rbENQ1_ENQ9 = new System.Windows.Forms.RadioButton();
            this.rbENQ9 = new System.Windows.Forms.RadioButton();
            this.rbENQ1 = new System.Windows.Forms.RadioButton();
            this.edt_Normal = new System.Windows.Forms.TextBox();
            this.edt_Additional = new System.Windows.Forms.TextBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.lbNormal = new System.Windows.Forms.Label();
            this.lbAdditional = new System.Windows.Forms.Label();
            this.edtENQ9decimal = new System.Windows.Forms.TextBox();
            this.lbConnectState = new System.Windows.Forms.Label();
            this.butSaveToFile = new System.Windows.Forms.Button();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.button1 = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.gbMode.SuspendLayout();
            this.gbPollingMode.SuspendLayout();
            this.SuspendLayout();
            // 
            // cbComPort
            // 
            this.cbComPort.FormattingEnabled = true;
            this.cbComPort.Location = new System.Drawing.Point(25, 43);
            this.cbComPort.Name = "cbComPort";
            this.cbComPort.Size = new System.Drawing.Size(74, 21);
            this.cbComPort.TabIndex = 0;
            this.cbComPort.SelectedIndexChanged += new System.EventHandler(this.cbComPort_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(22, 27);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "COM Port";
            // 
            // gbMode
            // 
            this.gbMode.Controls.Add(this.rbPolling);
            this.gbMode.Controls.Add(this.rbStandard);
            this.gbMode.Location = new System.Drawing.Point(129, 27);
            this.gbMode.Name = "gbMode";
            this.gbMode.Size = new System.Drawing.Size(117, 96);
            this.gbMode.TabIndex = 2;
            this.gbMode.TabStop = false;
            this.gbMode.Text = "Mode";
            // 
            // rbPolling
            // 
            this.rbPolling.AutoSize = true;
            this.rbPolling.Location = new System.Drawing.Point(7, 45);
            this.rbPolling.Name = "rbPolling";
            this.rbPolling.Size = new System.Drawing.Size(56, 17);
            this.rbPolling.TabIndex = 1;
            this.rbPolling.TabStop = true;
            this.rbPolling.Text = "Polling";
            this.rbPolling.UseVisualStyleBackColor = true;
            this.rbPolling.CheckedChanged += new System.EventHandler(this.rbPolling_CheckedChanged);
            // 
            // rbStandard
            // 
            this.rbStandard.AutoSize = true;
            this.rbStandard.Location = new System.Drawing.Point(7, 19);
            this.rbStandard.Name = "rbStandard";
            this.rbStandard.Size = new System.Drawing.Size(68, 17);
            this.rbStandard.TabIndex = 0;
            this.rbStandard.TabStop = true;
            this.rbStandard.Text = "Standard";
            this.rbStandard.UseVisualStyleBackColor = true;
            this.rbStandard.CheckedChanged += new System.EventHandler(this.rbStandard_CheckedChanged);
            // 
            // gbPollingMode
            // 
            this.gbPollingMode.Controls.Add(this.rbENQ1_ENQ9);
            this.gbPollingMode.Controls.Add(this.rbENQ9);
            this.gbPollingMode.Controls.Add(this.rbENQ1);
            this.gbPollingMode.Location = new System.Drawing.Point(271, 27);
            this.gbPollingMode.Name = "gbPollingMode";
            this.gbPollingMode.Size = new System.Drawing.Size(117, 96);
            this.gbPollingMode.TabIndex = 3;
            this.gbPollingMode.TabStop = false;
            this.gbPollingMode.Text = "Polling Mode";
            // 
            // rbENQ1_ENQ9
            // 
            this.rbENQ1_ENQ9.AutoSize = true;
            this.rbENQ1_ENQ9.Location = new System.Drawing.Point(8, 67);
            this.rbENQ1_ENQ9.Name = "rbENQ1_ENQ9";
            this.rbENQ1_ENQ9.Size = new System.Drawing.Size(95, 17);
            this.rbENQ1_ENQ9.TabIndex = 2;
            this.rbENQ1_ENQ9.TabStop = true;
            this.rbENQ1_ENQ9.Text = "ENQ1 + ENQ9";
            this.rbENQ1_ENQ9.UseVisualStyleBackColor = true;
            this.rbENQ1_ENQ9.CheckedChanged += new System.EventHandler(this.rbENQ1_ENQ9_CheckedChanged);
            // 
            // rbENQ9
            // 
            this.rbENQ9.AutoSize = true;
            this.rbENQ9.Location = new System.Drawing.Point(8, 45);
            this.rbENQ9.Name = "rbENQ9";
            this.rbENQ9.Size = new System.Drawing.Size(54, 17);
            this.rbENQ9.TabIndex = 1;
            this.rbENQ9.TabStop = true;
            this.rbENQ9.Text = "ENQ9";
            this.rbENQ9.UseVisualStyleBackColor = true;
            this.rbENQ9.CheckedChanged += new System.EventHandler(this.rbENQ9_CheckedChanged);
            // 
            // rbENQ1
            // 
            this.rbENQ1.AutoSize = true;
            this.rbENQ1.Location = new System.Drawing.Point(8, 23);
            this.rbENQ1.Name = "rbENQ1";
            this.rbENQ1.Size = new System.Drawing.Size(54, 17);
            this.rbENQ1.TabIndex = 0;
            this.rbENQ1.TabStop = true;
            this.rbENQ1.Text = "ENQ1";
            this.rbENQ1.UseVisualStyleBackColor = true;
            this.rbENQ1.CheckedChanged += new System.EventHandler(this.rbENQ1_CheckedChanged);
            // 
            // edt_Normal
            // 
            this.edt_Normal.BackColor = System.Drawing.SystemColors.HighlightText;
            this.edt_Normal.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.edt_Normal.Location = new System.Drawing.Point(25, 174);
            this.edt_Normal.Name = "edt_Normal";
            this.edt_Normal.ReadOnly = true;
            this.edt_Normal.Size = new System.Drawing.Size(307, 29);
            this.edt_Normal.TabIndex = 4;
            // 
            // edt_Additional
            // 
            this.edt_Additional.BackColor = System.Drawing.SystemColors.HighlightText;
            this.edt_Additional.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.edt_Additional.Location = new System.Drawing.Point(25, 209);
            this.edt_Additional.Name = "edt_Additional";
            this.edt_Additional.ReadOnly = true;
            this.edt_Additional.Size = new System.Drawing.Size(246, 29);
            this.edt_Additional.TabIndex = 5;
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // lbNormal
            // 
            this.lbNormal.AutoSize = true;
            this.lbNormal.Location = new System.Drawing.Point(338, 185);
            this.lbNormal.Name = "lbNormal";
            this.lbNormal.Size = new System.Drawing.Size(50, 13);
            this.lbNormal.TabIndex = 6;
            this.lbNormal.Text = "Standard";
            // 
            // lbAdditional
            // 
            this.lbAdditional.AutoSize = true;
            this.lbAdditional.Location = new System.Drawing.Point(338, 220);
            this.lbAdditional.Name = "lbAdditional";
            this.lbAdditional.Size = new System.Drawing.Size(36, 13);
            this.lbAdditional.TabIndex = 7;
            this.lbAdditional.Text = "ENQ9";
            // 
            // edtENQ9decimal
            // 
            this.edtENQ9decimal.BackColor = System.Drawing.SystemColors.HighlightText;
            this.edtENQ9decimal.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.edtENQ9decimal.Location = new System.Drawing.Point(275, 209);
            this.edtENQ9decimal.Name = "edtENQ9decimal";
            this.edtENQ9decimal.ReadOnly = true;
            this.edtENQ9decimal.Size = new System.Drawing.Size(58, 29);
            this.edtENQ9decimal.TabIndex = 8;
            // 
            // lbConnectState
            // 
            this.lbConnectState.AutoSize = true;
            this.lbConnectState.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbConnectState.Location = new System.Drawing.Point(22, 144);
            this.lbConnectState.Name = "lbConnectState";
            this.lbConnectState.Size = new System.Drawing.Size(94, 15);
            this.lbConnectState.TabIndex = 9;
            this.lbConnectState.Text = "Disconnected";
            // 
            // butSaveToFile
            // 
            this.butSaveToFile.Enabled = false;
            this.butSaveToFile.Location = new System.Drawing.Point(428, 255);
            this.butSaveToFile.Name = "butSaveToFile";
            this.butSaveToFile.Size = new System.Drawing.Size(94, 25);
            this.butSaveToFile.TabIndex = 11;
            this.butSaveToFile.Text = "Save to File";
            this.butSaveToFile.UseVisualStyleBackColor = true;
            this.butSaveToFile.Click += new System.EventHandler(this.butSaveToFile_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(661, 255);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(93, 24);
            this.button1.TabIndex = 12;
            this.button1.Text = "Clear";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // textBox1
            // 
            this.textBox1.AcceptsReturn = true;
            this.textBox1.Location = new System.Drawing.Point(428, 35);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox1.Size = new System.Drawing.Size(326, 203);
            this.textBox1.TabIndex = 13;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(777, 299);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.butSaveToFile);
            this.Controls.Add(this.lbConnectState);
            this.Controls.Add(this.edtENQ9decimal);
            this.Controls.Add(this.lbAdditional);
            this.Controls.Add(this.lbNormal);
            this.Controls.Add(this.edt_Additional);
            this.Controls.Add(this.edt_Normal);
            this.Controls.Add(this.gbPollingMode);
            this.Controls.Add(this.gbMode);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cbComPort);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "Melravel USB2 COM Test V 8.0a-64";
            this.gbMode.ResumeLayout(false);
            this.gbMode.PerformLayout();
            this.gbPollingMode.ResumeLayout(false);
            this.gbPollingMode.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox cbComPort;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox gbMode;
        private System.Windows.Forms.RadioButton rbPolling;
        private System.Windows.Forms.RadioButton rbStandard;
        private System.Windows.Forms.GroupBox gbPollingMode;
        private System.Windows.Forms.RadioButton rbENQ1_ENQ9;
        private System.Windows.Forms.RadioButton rbENQ9;
        private System.Windows.Forms.RadioButton rbENQ1;
        private System.Windows.Forms.TextBox edt_Normal;
        private System.Windows.Forms.TextBox edt_Additional;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label lbNormal;
        private System.Windows.Forms.Label lbAdditional;
        private System.Windows.Forms.TextBox edtENQ9decimal;
        private System.Windows.Forms.Label lbConnectState;
        private System.Windows.Forms.Button butSaveToFile;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox textBox1;
    }
}
