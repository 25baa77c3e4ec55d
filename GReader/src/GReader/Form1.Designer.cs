namespace GReader
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mcPendingAnimation1 = new brariZa.BaseConntrols.mcPendingAnimation();
            this.smoothListView1 = new brariZa.mcListPanel();
            this.mcPanel1 = new brariZa.mcPanel();
            this.MoreMenu = new brariZa.BaseConntrols.mcSimpleButton();
            this.Reload = new brariZa.BaseConntrols.mcSimpleButton();
            this.Home = new brariZa.BaseConntrols.mcSimpleButton();
            this.Shared = new brariZa.BaseConntrols.mcSimpleButton();
            this.Feeds = new brariZa.BaseConntrols.mcSimpleButton();
            this.Starred = new brariZa.BaseConntrols.mcSimpleButton();
            this.Reading = new brariZa.BaseConntrols.mcSimpleButton();
            this.mcTitleBar1 = new brariZa.mcTitleBar();
            this.MarkAllRead = new brariZa.BaseConntrols.mcSimpleButton();
            this.mcPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mcPendingAnimation1
            // 
            this.mcPendingAnimation1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.mcPendingAnimation1.Location = new System.Drawing.Point(215, 0);
            this.mcPendingAnimation1.Name = "mcPendingAnimation1";
            this.mcPendingAnimation1.Size = new System.Drawing.Size(25, 25);
            this.mcPendingAnimation1.TabIndex = 5;
            // 
            // smoothListView1
            // 
            this.smoothListView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.smoothListView1.Location = new System.Drawing.Point(0, 26);
            this.smoothListView1.Name = "smoothListView1";
            this.smoothListView1.Size = new System.Drawing.Size(240, 113);
            this.smoothListView1.TabIndex = 1;
            // 
            // mcPanel1
            // 
            this.mcPanel1.Controls.Add(this.MarkAllRead);
            this.mcPanel1.Controls.Add(this.MoreMenu);
            this.mcPanel1.Controls.Add(this.Reload);
            this.mcPanel1.Controls.Add(this.Home);
            this.mcPanel1.Controls.Add(this.Shared);
            this.mcPanel1.Controls.Add(this.Feeds);
            this.mcPanel1.Controls.Add(this.Starred);
            this.mcPanel1.Controls.Add(this.Reading);
            this.mcPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.mcPanel1.Location = new System.Drawing.Point(0, 139);
            this.mcPanel1.Name = "mcPanel1";
            this.mcPanel1.Size = new System.Drawing.Size(240, 155);
            // 
            // MoreMenu
            // 
            this.MoreMenu.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.MoreMenu.BackColor = System.Drawing.Color.White;
            this.MoreMenu.Checked = false;
            this.MoreMenu.IsSliding = false;
            this.MoreMenu.Location = new System.Drawing.Point(205, 6);
            this.MoreMenu.Name = "MoreMenu";
            this.MoreMenu.NeedRefresh = false;
            this.MoreMenu.Pushed = false;
            this.MoreMenu.Size = new System.Drawing.Size(32, 32);
            this.MoreMenu.SwipeSensitivity = 5;
            this.MoreMenu.TabIndex = 6;
            this.MoreMenu.Click += new System.EventHandler(this.MoreMenu_Click);
            // 
            // Reload
            // 
            this.Reload.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.Reload.BackColor = System.Drawing.Color.White;
            this.Reload.Checked = false;
            this.Reload.IsSliding = false;
            this.Reload.Location = new System.Drawing.Point(155, 6);
            this.Reload.Name = "Reload";
            this.Reload.NeedRefresh = false;
            this.Reload.Pushed = false;
            this.Reload.Size = new System.Drawing.Size(32, 32);
            this.Reload.SwipeSensitivity = 5;
            this.Reload.TabIndex = 3;
            this.Reload.Click += new System.EventHandler(this.Reload_Click);
            // 
            // Home
            // 
            this.Home.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.Home.BackColor = System.Drawing.Color.White;
            this.Home.Checked = false;
            this.Home.IsSliding = false;
            this.Home.Location = new System.Drawing.Point(41, 6);
            this.Home.Name = "Home";
            this.Home.NeedRefresh = false;
            this.Home.Pushed = false;
            this.Home.Size = new System.Drawing.Size(32, 32);
            this.Home.SwipeSensitivity = 5;
            this.Home.TabIndex = 0;
            this.Home.Click += new System.EventHandler(this.Home_Click);
            // 
            // Shared
            // 
            this.Shared.BackColor = System.Drawing.Color.White;
            this.Shared.Checked = false;
            this.Shared.IsSliding = false;
            this.Shared.Location = new System.Drawing.Point(3, 44);
            this.Shared.Name = "Shared";
            this.Shared.NeedRefresh = false;
            this.Shared.Pushed = false;
            this.Shared.Size = new System.Drawing.Size(234, 32);
            this.Shared.SwipeSensitivity = 5;
            this.Shared.TabIndex = 4;
            this.Shared.Click += new System.EventHandler(this.Shared_Click);
            // 
            // Feeds
            // 
            this.Feeds.BackColor = System.Drawing.Color.White;
            this.Feeds.Checked = false;
            this.Feeds.IsSliding = false;
            this.Feeds.Location = new System.Drawing.Point(3, 82);
            this.Feeds.Name = "Feeds";
            this.Feeds.NeedRefresh = false;
            this.Feeds.Pushed = false;
            this.Feeds.Size = new System.Drawing.Size(234, 32);
            this.Feeds.SwipeSensitivity = 5;
            this.Feeds.TabIndex = 5;
            this.Feeds.Click += new System.EventHandler(this.Feeds_Click);
            // 
            // Starred
            // 
            this.Starred.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.Starred.BackColor = System.Drawing.Color.White;
            this.Starred.Checked = false;
            this.Starred.IsSliding = false;
            this.Starred.Location = new System.Drawing.Point(117, 6);
            this.Starred.Name = "Starred";
            this.Starred.NeedRefresh = false;
            this.Starred.Pushed = false;
            this.Starred.Size = new System.Drawing.Size(32, 32);
            this.Starred.SwipeSensitivity = 5;
            this.Starred.TabIndex = 2;
            this.Starred.Click += new System.EventHandler(this.Starred_Click);
            // 
            // Reading
            // 
            this.Reading.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.Reading.BackColor = System.Drawing.Color.White;
            this.Reading.Checked = false;
            this.Reading.IsSliding = false;
            this.Reading.Location = new System.Drawing.Point(79, 6);
            this.Reading.Name = "Reading";
            this.Reading.NeedRefresh = false;
            this.Reading.Pushed = false;
            this.Reading.Size = new System.Drawing.Size(32, 32);
            this.Reading.SwipeSensitivity = 5;
            this.Reading.TabIndex = 1;
            this.Reading.Click += new System.EventHandler(this.Reading_Click);
            // 
            // mcTitleBar1
            // 
            this.mcTitleBar1.BackColor = System.Drawing.Color.White;
            this.mcTitleBar1.Dock = System.Windows.Forms.DockStyle.Top;
            this.mcTitleBar1.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Regular);
            this.mcTitleBar1.ForeColor = System.Drawing.Color.Black;
            this.mcTitleBar1.GradientBackground = false;
            this.mcTitleBar1.Location = new System.Drawing.Point(0, 0);
            this.mcTitleBar1.Name = "mcTitleBar1";
            this.mcTitleBar1.Size = new System.Drawing.Size(240, 26);
            this.mcTitleBar1.TabIndex = 4;
            // 
            // MarkAllRead
            // 
            this.MarkAllRead.BackColor = System.Drawing.Color.White;
            this.MarkAllRead.Checked = false;
            this.MarkAllRead.IsSliding = false;
            this.MarkAllRead.Location = new System.Drawing.Point(3, 120);
            this.MarkAllRead.Name = "MarkAllRead";
            this.MarkAllRead.NeedRefresh = false;
            this.MarkAllRead.Pushed = false;
            this.MarkAllRead.Size = new System.Drawing.Size(234, 32);
            this.MarkAllRead.SwipeSensitivity = 5;
            this.MarkAllRead.TabIndex = 7;
            this.MarkAllRead.Click += new System.EventHandler(this.MarkAllRead_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.ControlBox = false;
            this.Controls.Add(this.mcPendingAnimation1);
            this.Controls.Add(this.smoothListView1);
            this.Controls.Add(this.mcPanel1);
            this.Controls.Add(this.mcTitleBar1);
            this.Name = "Form1";
            this.mcPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.MainMenu mainMenu1;
        private brariZa.mcListPanel smoothListView1;
        private brariZa.mcTitleBar mcTitleBar1;
        private brariZa.BaseConntrols.mcSimpleButton Shared;
        private brariZa.BaseConntrols.mcSimpleButton Feeds;
        private brariZa.BaseConntrols.mcSimpleButton Starred;
        private brariZa.BaseConntrols.mcSimpleButton Reading;
        private brariZa.BaseConntrols.mcSimpleButton Home;
        private brariZa.BaseConntrols.mcSimpleButton Reload;
        private brariZa.mcPanel mcPanel1;
        private brariZa.BaseConntrols.mcSimpleButton MoreMenu;
        private brariZa.BaseConntrols.mcPendingAnimation mcPendingAnimation1;
        private brariZa.BaseConntrols.mcSimpleButton MarkAllRead;
    }
}
