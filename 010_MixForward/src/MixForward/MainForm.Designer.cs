namespace MixForward
{
    partial class MainForm
    {
        /// <summary>
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
        /// Обязательный метод для поддержки конструктора - не изменяйте
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.StripTextModule = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStatusLoadModule = new System.Windows.Forms.ToolStripStatusLabel();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.panel3 = new System.Windows.Forms.Panel();
            this.leftdownText = new System.Windows.Forms.TextBox();
            this.splitter2 = new System.Windows.Forms.Splitter();
            this.panel4 = new System.Windows.Forms.Panel();
            this.leftupText = new System.Windows.Forms.TextBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.rightdownText = new System.Windows.Forms.TextBox();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.panel1 = new System.Windows.Forms.Panel();
            this.rightupText = new System.Windows.Forms.TextBox();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.outputTextTimer = new System.Windows.Forms.Timer(this.components);
            this.statusStrip1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.StripTextModule,
            this.toolStatusLoadModule});
            this.statusStrip1.Location = new System.Drawing.Point(0, 489);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(792, 22);
            this.statusStrip1.TabIndex = 7;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // StripTextModule
            // 
            this.StripTextModule.Name = "StripTextModule";
            this.StripTextModule.Size = new System.Drawing.Size(88, 17);
            this.StripTextModule.Text = "Loaded modules:";
            // 
            // toolStatusLoadModule
            // 
            this.toolStatusLoadModule.Name = "toolStatusLoadModule";
            this.toolStatusLoadModule.Size = new System.Drawing.Size(13, 17);
            this.toolStatusLoadModule.Text = "0";
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.clearToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(792, 24);
            this.menuStrip1.TabIndex = 8;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.closeToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(111, 22);
            this.closeToolStripMenuItem.Text = "Close";
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // clearToolStripMenuItem
            // 
            this.clearToolStripMenuItem.Name = "clearToolStripMenuItem";
            this.clearToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.clearToolStripMenuItem.Text = "Clear";
            this.clearToolStripMenuItem.Click += new System.EventHandler(this.clearToolStripMenuItem_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 24);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.panel3);
            this.splitContainer1.Panel1.Controls.Add(this.splitter2);
            this.splitContainer1.Panel1.Controls.Add(this.panel4);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.panel2);
            this.splitContainer1.Panel2.Controls.Add(this.splitter1);
            this.splitContainer1.Panel2.Controls.Add(this.panel1);
            this.splitContainer1.Size = new System.Drawing.Size(792, 465);
            this.splitContainer1.SplitterDistance = 400;
            this.splitContainer1.TabIndex = 9;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.leftdownText);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 265);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(400, 200);
            this.panel3.TabIndex = 5;
            // 
            // leftdownText
            // 
            this.leftdownText.BackColor = System.Drawing.Color.Black;
            this.leftdownText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.leftdownText.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.leftdownText.ForeColor = System.Drawing.Color.White;
            this.leftdownText.Location = new System.Drawing.Point(0, 0);
            this.leftdownText.Multiline = true;
            this.leftdownText.Name = "leftdownText";
            this.leftdownText.ReadOnly = true;
            this.leftdownText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.leftdownText.Size = new System.Drawing.Size(400, 200);
            this.leftdownText.TabIndex = 1;
            this.leftdownText.WordWrap = false;
            // 
            // splitter2
            // 
            this.splitter2.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter2.Location = new System.Drawing.Point(0, 260);
            this.splitter2.MinSize = 12;
            this.splitter2.Name = "splitter2";
            this.splitter2.Size = new System.Drawing.Size(400, 5);
            this.splitter2.TabIndex = 4;
            this.splitter2.TabStop = false;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.leftupText);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel4.Location = new System.Drawing.Point(0, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(400, 260);
            this.panel4.TabIndex = 3;
            // 
            // leftupText
            // 
            this.leftupText.BackColor = System.Drawing.Color.Black;
            this.leftupText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.leftupText.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.leftupText.ForeColor = System.Drawing.Color.White;
            this.leftupText.Location = new System.Drawing.Point(0, 0);
            this.leftupText.Multiline = true;
            this.leftupText.Name = "leftupText";
            this.leftupText.ReadOnly = true;
            this.leftupText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.leftupText.Size = new System.Drawing.Size(400, 260);
            this.leftupText.TabIndex = 0;
            this.leftupText.WordWrap = false;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.rightdownText);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 265);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(388, 200);
            this.panel2.TabIndex = 2;
            // 
            // rightdownText
            // 
            this.rightdownText.BackColor = System.Drawing.Color.Black;
            this.rightdownText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rightdownText.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.rightdownText.ForeColor = System.Drawing.Color.White;
            this.rightdownText.Location = new System.Drawing.Point(0, 0);
            this.rightdownText.Multiline = true;
            this.rightdownText.Name = "rightdownText";
            this.rightdownText.ReadOnly = true;
            this.rightdownText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.rightdownText.Size = new System.Drawing.Size(388, 200);
            this.rightdownText.TabIndex = 1;
            this.rightdownText.WordWrap = false;
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter1.Location = new System.Drawing.Point(0, 260);
            this.splitter1.MinSize = 12;
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(388, 5);
            this.splitter1.TabIndex = 1;
            this.splitter1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.rightupText);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(388, 260);
            this.panel1.TabIndex = 0;
            // 
            // rightupText
            // 
            this.rightupText.BackColor = System.Drawing.Color.Black;
            this.rightupText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rightupText.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.rightupText.ForeColor = System.Drawing.Color.White;
            this.rightupText.Location = new System.Drawing.Point(0, 0);
            this.rightupText.Multiline = true;
            this.rightupText.Name = "rightupText";
            this.rightupText.ReadOnly = true;
            this.rightupText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.rightupText.Size = new System.Drawing.Size(388, 260);
            this.rightupText.TabIndex = 1;
            this.rightupText.WordWrap = false;
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "MixForward";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseDoubleClick);
            // 
            // outputTextTimer
            // 
            this.outputTextTimer.Enabled = true;
            this.outputTextTimer.Interval = 1000;
            this.outputTextTimer.Tick += new System.EventHandler(this.outputTextTimer_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(792, 511);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Name = "MainForm";
            this.Text = "MixForward";
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TextBox rightdownText;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox rightupText;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.TextBox leftdownText;
        private System.Windows.Forms.Splitter splitter2;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.TextBox leftupText;
        private System.Windows.Forms.ToolStripStatusLabel StripTextModule;
        private System.Windows.Forms.ToolStripStatusLabel toolStatusLoadModule;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ToolStripMenuItem clearToolStripMenuItem;
        private System.Windows.Forms.Timer outputTextTimer;
    }
}
