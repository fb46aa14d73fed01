namespace Pling
{
    partial class PosixForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PosixForm));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.pgb = new PingGraphBox();
            ((System.ComponentModel.ISupportInitialize)(this.pgb)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoEllipsis = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.label1.Font = new System.Drawing.Font("Calibri", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(2, 83);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(251, 17);
            this.label1.TabIndex = 1;
            this.label1.Text = "HostAdresse: Unbekannt";
            // 
            // label2
            // 
            this.label2.AutoEllipsis = true;
            this.label2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.label2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.label2.Location = new System.Drawing.Point(2, 100);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(251, 17);
            this.label2.TabIndex = 2;
            this.label2.Text = "Kein Ping durchgeführt";
            // 
            // label3
            // 
            this.label3.AutoEllipsis = true;
            this.label3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.label3.Font = new System.Drawing.Font("Calibri", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.ForeColor = System.Drawing.Color.Gray;
            this.label3.Location = new System.Drawing.Point(2, 117);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(251, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "Letzte Meldung ...";
            // 
            // pgb
            // 
            this.pgb.Address = null;
            this.pgb.Average = ((long)(0));
            this.pgb.AvgMesspunkte = 50;
            this.pgb.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(20)))), ((int)(((byte)(30)))));
            this.pgb.DnsHostHostName = "";
            this.pgb.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pgb.HostIp = null;
            this.pgb.Image = ((System.Drawing.Image)(resources.GetObject("pgb.Image")));
            this.pgb.Location = new System.Drawing.Point(2, 2);
            this.pgb.Max = 150D;
            this.pgb.Name = "pgb";
            this.pgb.Port = 0;
            this.pgb.Size = new System.Drawing.Size(251, 81);
            this.pgb.TabIndex = 0;
            this.pgb.TabStop = false;
            this.pgb.TextLeft = "";
            this.pgb.WaitMsec = 5000;
            this.pgb.PingDoneEvent += new PingGraphBox.PingDoneEventDelegate(this.pgb_PingDoneEvent);
            this.pgb.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pgb_MouseClick);
            this.pgb.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.pgb_MouseClick);
            this.pgb.MouseHover += new System.EventHandler(this.PosixForm_MouseHover);
            // 
            // PosixForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(48)))), ((int)(((byte)(64)))));
            this.ClientSize = new System.Drawing.Size(255, 132);
            this.Controls.Add(this.pgb);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Font = new System.Drawing.Font("Calibri", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "PosixForm";
            this.Opacity = 0.8D;
            this.Padding = new System.Windows.Forms.Padding(2);
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.PosixForm_Load);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pgb_MouseClick);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.pgb_MouseClick);
            this.MouseHover += new System.EventHandler(this.PosixForm_MouseHover);
            ((System.ComponentModel.ISupportInitialize)(this.pgb)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private PingGraphBox pgb;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
    }
}
