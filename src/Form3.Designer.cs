namespace ModbusEditor
    {
    partial class Form3
        {
        private System.Windows.Forms.CheckBox cbSerialSelector;
        private System.Windows.Forms.CheckBox cbEthernetSelector;
        private System.Windows.Forms.CheckBox cbDontShowInterfaceSelector;
        private System.Windows.Forms.Button btn;
        private System.Windows.Forms.Label lblUsbAlwaysEnabled;
        private System.Windows.Forms.ComboBox cbForm3SerialPort;

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
            {
            if (disposing && (components != null))
                {
                components.Dispose();
                }
            base.Dispose(disposing);
            }

        private void InitializeComponent()
            {
            this.cbSerialSelector = new System.Windows.Forms.CheckBox();
            this.cbEthernetSelector = new System.Windows.Forms.CheckBox();
            this.cbDontShowInterfaceSelector = new System.Windows.Forms.CheckBox();
            this.btn = new System.Windows.Forms.Button();
            this.lblUsbAlwaysEnabled = new System.Windows.Forms.Label();
            this.cbForm3SerialPort = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // cbSerialSelector
            // 
            this.cbSerialSelector.AutoSize = true;
            this.cbSerialSelector.Location = new System.Drawing.Point(56, 26);
            this.cbSerialSelector.Name = "cbSerialSelector";
            this.cbSerialSelector.Size = new System.Drawing.Size(138, 17);
            this.cbSerialSelector.TabIndex = 0;
            this.cbSerialSelector.Text = "Enable Serial Discovery";
            this.cbSerialSelector.UseVisualStyleBackColor = true;
            this.cbSerialSelector.CheckedChanged += new System.EventHandler(this.cbSerialSelector_CheckedChanged);
            // 
            // cbEthernetSelector
            // 
            this.cbEthernetSelector.AutoSize = true;
            this.cbEthernetSelector.Location = new System.Drawing.Point(56, 62);
            this.cbEthernetSelector.Name = "cbEthernetSelector";
            this.cbEthernetSelector.Size = new System.Drawing.Size(152, 17);
            this.cbEthernetSelector.TabIndex = 1;
            this.cbEthernetSelector.Text = "Enable Ethernet Discovery";
            this.cbEthernetSelector.UseVisualStyleBackColor = true;
            this.cbEthernetSelector.CheckedChanged += new System.EventHandler(this.cbEthernetSelector_CheckedChanged);
            // 
            // cbDontShowInterfaceSelector
            // 
            this.cbDontShowInterfaceSelector.AutoSize = true;
            this.cbDontShowInterfaceSelector.Location = new System.Drawing.Point(56, 146);
            this.cbDontShowInterfaceSelector.Name = "cbDontShowInterfaceSelector";
            this.cbDontShowInterfaceSelector.Size = new System.Drawing.Size(151, 17);
            this.cbDontShowInterfaceSelector.TabIndex = 2;
            this.cbDontShowInterfaceSelector.Text = "Don't show this on start-up";
            this.cbDontShowInterfaceSelector.UseVisualStyleBackColor = true;
            this.cbDontShowInterfaceSelector.CheckedChanged += new System.EventHandler(this.cbDontShowInterfaceSelector_CheckedChanged);
            // 
            // btn
            // 
            this.btn.Location = new System.Drawing.Point(188, 202);
            this.btn.Name = "btn";
            this.btn.Size = new System.Drawing.Size(75, 23);
            this.btn.TabIndex = 3;
            this.btn.Text = "Continue";
            this.btn.UseVisualStyleBackColor = true;
            this.btn.Click += new System.EventHandler(this.btn_Click);
            // 
            // lblUsbAlwaysEnabled
            // 
            this.lblUsbAlwaysEnabled.AutoSize = true;
            this.lblUsbAlwaysEnabled.Location = new System.Drawing.Point(53, 99);
            this.lblUsbAlwaysEnabled.Name = "lblUsbAlwaysEnabled";
            this.lblUsbAlwaysEnabled.Size = new System.Drawing.Size(277, 26);
            this.lblUsbAlwaysEnabled.TabIndex = 4;
            this.lblUsbAlwaysEnabled.Text = "These settings may also be changed via the Settings Tab.  \r\n(USB discovery is always enabled)";
            // 
            // cbForm3SerialPort
            // 
            this.cbForm3SerialPort.FormattingEnabled = true;
            this.cbForm3SerialPort.Location = new System.Drawing.Point(214, 24);
            this.cbForm3SerialPort.Name = "cbForm3SerialPort";
            this.cbForm3SerialPort.Size = new System.Drawing.Size(121, 21);
            this.cbForm3SerialPort.TabIndex = 5;
            this.cbForm3SerialPort.SelectedIndexChanged += new System.EventHandler(this.cbForm3SerialPort_SelectedIndexChanged);
            // 
            // Form3
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(428, 237);
            this.Controls.Add(this.cbForm3SerialPort);
            this.Controls.Add(this.lblUsbAlwaysEnabled);
            this.Controls.Add(this.btn);
            this.Controls.Add(this.cbDontShowInterfaceSelector);
            this.Controls.Add(this.cbEthernetSelector);
            this.Controls.Add(this.cbSerialSelector);
            this.Name = "Form3";
            this.Text = "CSV Creator Interface Selector";
            this.Load += new System.EventHandler(this.Form3_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
            }
        }
    }
