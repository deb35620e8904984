/*
 * Shows an image file in a borderless, white, screen-centred window with no control box. The
 * constructor stores the path, and the image is read only when the Load event fires.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ModbusEditor
{
    public class Form2 : Form
    {
        private PictureBox pictureBox1;
        string glblImageName = "";
        private IContainer components = null;
        
        public Form2(string imageName)
        {
            glblImageName = imageName;
            InitializeComponent();
            this.StartPosition = FormStartPosition.CenterScreen;

        }

        private void Form2_Load(object sender, EventArgs e)
        {
            try
            {
                // A missing file, or one that Image.FromFile cannot read, leaves the picture box
                // empty instead of stopping the form.
                if (System.IO.File.Exists(glblImageName))
                {
                    pictureBox1.Image = Image.FromFile(glblImageName);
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
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pictureBox1 = new PictureBox();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new Point(1, 2);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(457, 104);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // Form2
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(460, 109);
            this.ControlBox = false;
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "Form2";
            this.Load += new EventHandler(this.Form2_Load);
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
