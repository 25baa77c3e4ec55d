/*
 * Prompts for one line of text under a message, in a rounded white panel above a text box, with
 * Cancel and Submit buttons in a bottom bar. ShowDialog(string) puts the message in the label and
 * then runs the base modal loop. The Submit and Cancel handlers set DialogResult, which closes the
 * modal form, and the caller then reads Value. On a mobile device the soft input panel is shown on
 * load and hidden while closing.
 */
#region

using System;
using System.Windows.Forms;

#endregion

namespace brariZa
{
    /// <summary>
    /// This class extends the mcForm class to provide a window that allows for input
    /// and a message display. 
    /// </summary>
    public class InputBox : mcForm
    {
        #region Designer Generated Code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Carries its placeholder text and is wired to sipClick, so pressing it reopens the input
        /// panel and sets no DialogResult.
        /// </summary>
        private mcButton btnOK;
        private mcPanel bottom;
        private mcButton btnCancel;
        private mcButton btnOK2;
        private TextBox txtInput;
        private mcPanel main;
        private mcLable lblMessage;

        private System.Drawing.Font whiteFont =
            new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);

        private mcRoundPanel roundPanel1;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InputBox"/> class.
        /// </summary>
        public InputBox()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// true if managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnOK = new brariZa.mcButton();
            this.bottom = new brariZa.mcPanel();
            this.btnOK2 = new brariZa.mcButton();
            this.btnCancel = new brariZa.mcButton();
            this.txtInput = new System.Windows.Forms.TextBox();
            this.main = new brariZa.mcPanel();
            this.roundPanel1 = new brariZa.mcRoundPanel();
            this.lblMessage = new brariZa.mcLable();
            this.bottom.SuspendLayout();
            this.main.SuspendLayout();
            this.roundPanel1.SuspendLayout();
            this.SuspendLayout();

            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
            this.btnOK.ForeColor = System.Drawing.Color.White;
            this.btnOK.Location = new System.Drawing.Point(200, 3);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(37, 28);
            this.btnOK.TabIndex = 5;
            this.btnOK.Text = "btnOK";
            this.btnOK.Click += new System.EventHandler(this.sipClick);

            this.bottom.BackColor = System.Drawing.Color.MidnightBlue;
            this.bottom.Controls.Add(this.btnOK2);
            this.bottom.Controls.Add(this.btnOK);
            this.bottom.Controls.Add(this.btnCancel);
            this.bottom.Dock = System.Windows.Forms.DockStyle.Bottom; this.bottom.Location = new System.Drawing.Point(0, 259);
            this.bottom.Name = "bottom";
            this.bottom.Size = new System.Drawing.Size(240, 35);
            this.bottom.Transparent = false;

            this.btnOK2.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnOK2.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
            this.btnOK2.ForeColor = System.Drawing.Color.White;
            this.btnOK2.Location = new System.Drawing.Point(102, 3);
            this.btnOK2.Name = "btnOK2";
            this.btnOK2.Size = new System.Drawing.Size(93, 28);
            this.btnOK2.TabIndex = 6;
            this.btnOK2.Text = "Submit";
            this.btnOK2.Click += new System.EventHandler(this.btnOK2_Click);

            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnCancel.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
            this.btnCancel.ForeColor = System.Drawing.Color.White;
            this.btnCancel.Location = new System.Drawing.Point(3, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(93, 28);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);

            this.txtInput.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtInput.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtInput.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.txtInput.Location = new System.Drawing.Point(25, 230);
            this.txtInput.Name = "txtInput";
            this.txtInput.Size = new System.Drawing.Size(191, 26);
            this.txtInput.TabIndex = 7;

            this.main.BackColor = System.Drawing.Color.Black;
            this.main.Controls.Add(this.roundPanel1);
            this.main.Controls.Add(this.txtInput);
            this.main.Controls.Add(this.bottom);
            this.main.Dock = System.Windows.Forms.DockStyle.Fill; this.main.Location = new System.Drawing.Point(0, 0);
            this.main.Name = "main";
            this.main.Size = new System.Drawing.Size(240, 294);
            this.main.Transparent = true;

            this.roundPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.roundPanel1.BackColor = System.Drawing.Color.White;
            this.roundPanel1.BorderColor = System.Drawing.Color.Black;
            this.roundPanel1.Controls.Add(this.lblMessage);
            this.roundPanel1.Location = new System.Drawing.Point(6, 4);
            this.roundPanel1.Name = "roundPanel1";
            this.roundPanel1.RoundEdges = 10;
            this.roundPanel1.Size = new System.Drawing.Size(230, 220);
            this.roundPanel1.TabIndex = 11;
            this.roundPanel1.Text = "roundPanel1";

            this.lblMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)); this.lblMessage.BackColor = System.Drawing.Color.White; this.lblMessage.Border = false;
            this.lblMessage.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
            this.lblMessage.ForeColor = System.Drawing.Color.Black;
            this.lblMessage.HorizontalAllignment = System.Drawing.StringAlignment.Center;
            this.lblMessage.Location = new System.Drawing.Point(3, 3);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(224, 214);
            this.lblMessage.TabIndex = 10;
            this.lblMessage.Text = "mcLable";

            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Controls.Add(this.main);
            this.Name = "InputBox";
            this.Text = "InputBox";
            this.TransparentBackground = true; this.TransparentBackgroundLightness = 50;
            this.Load += new System.EventHandler(this.mcInputBox_Load);
            this.bottom.ResumeLayout(false);
            this.main.ResumeLayout(false);
            this.roundPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private void mcInputBox_Load(object sender, EventArgs e)
        {
            // Selecting before focusing highlights any preset Value, so the first keystroke
            // replaces it.
            txtInput.SelectAll();
            txtInput.Focus();
        }

        /// <summary>
        /// The OnLoad method for the Window class.
        /// </summary>
        /// <param name="e">
        /// An <see cref="EventArgs"/> object that contains the event data.
        /// </param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            this.SuspendLayout();

            if (mcTools.IsMobileDevice)
            {
                mcTools.ShowSIP(true);
            }

            this.ResumeLayout();
        }

        /// <summary>
        /// Interupts the window closing event
        /// </summary>
        /// <param name="e">
        /// A <see cref="System.ComponentModel.CancelEventArgs"/> that contains the event data. 
        /// </param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The panel is hidden before base.OnClosing raises Closing, so it stays hidden even if
            // a handler cancels the close.
            if (mcTools.IsMobileDevice)
            {
                mcTools.ShowSIP(false);
            }

            base.OnClosing(e);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the displayed message in the InputBox
        /// </summary>
        /// <value>The string do be displayed in the message area</value>
        public string Message
        {
            get
            {
                return this.lblMessage.Text;
            }

            set
            {
                this.lblMessage.Text = value;
            }
        }

        /// <summary>
        /// Gets/Sets the textBox value of the InputBox
        /// </summary>
        public string Value
        {
            get
            {
                return this.txtInput.Text;
            }

            set
            {
                this.txtInput.Text = value;
            }
        }

        #endregion

        /// <summary>
        /// Shows the inputbox with a custom message
        /// </summary>
        /// <param name="Message">The message to be displayed. Can be left empty.</param>
        /// <returns>A DialogResult value indication how the window was closed.</returns>
        public DialogResult ShowDialog(string Message)
        {
            // This writes the same label as the Message property. The text box keeps whatever
            // Value was set before the call.
            this.lblMessage.Text = Message;
            return base.ShowDialog();
        }

        private void btnOK2_Click(object sender, EventArgs e)
        {
            // On a modally shown form, setting DialogResult closes it and makes ShowDialog return
            // OK. The closing path then hides the input panel.
            this.DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Ends the modal loop the same way as Submit, returning Cancel. Value still holds
            // whatever was typed.
            this.DialogResult = DialogResult.Cancel;
        }

        private void sipClick(object sender, EventArgs e)
        {
            // Unlike OnLoad, this does not check IsMobileDevice before showing the panel.
            mcTools.ShowSIP(true);
        }
    }
}
