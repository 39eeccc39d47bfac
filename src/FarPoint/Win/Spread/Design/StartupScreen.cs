/*
 * Welcome dialog for the designer, with an image, two checkboxes and an OK button; the tip label
 * and second image are created hidden. OK closes the form, and on load it takes its owner's icon
 * when it has one. Nothing in this class reads the checkbox states.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace FarPoint.Win.Spread.Design
{
	/// <summary>
	/// Summary description for StartupScreen.
	/// </summary>
	public class StartupScreen : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;
		internal System.Windows.Forms.PictureBox startupImage;
		internal System.Windows.Forms.CheckBox showOnStartupCheck;
		internal System.Windows.Forms.CheckBox autoLaunchCheck;
		internal System.Windows.Forms.Button okButton;
		internal System.Windows.Forms.Label tipLabel;
		internal System.Windows.Forms.PictureBox tipImage;
		internal System.Windows.Forms.Label headerLabel;

		public StartupScreen()
		{
			InitializeComponent();
			this.AutoScale = false;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// InitializeComponent never assigns components, so this stays null here.
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(StartupScreen));
			this.headerLabel = new System.Windows.Forms.Label();
			this.Load += new System.EventHandler(this.StartupScreen_Load);
			this.startupImage = new System.Windows.Forms.PictureBox();
			this.showOnStartupCheck = new System.Windows.Forms.CheckBox();
			this.autoLaunchCheck = new System.Windows.Forms.CheckBox();
			this.okButton = new System.Windows.Forms.Button();
			this.okButton.Click += new System.EventHandler(this.startupscreen_OkBtn_Click);
			this.tipLabel = new System.Windows.Forms.Label();
			this.tipImage = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// startupImage
			// 
			this.startupImage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.startupImage.Name = "startupscreen_Image";
			this.startupImage.Image = ((System.Drawing.Bitmap)(resources.GetObject("startupscreen_Image.Image")));
			this.startupImage.Size = new System.Drawing.Size(484, 284);
			this.startupImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.startupImage.TabIndex = 0;
			this.startupImage.TabStop = false;
			// 
			// showOnStartupCheck
			// 
			this.showOnStartupCheck.Location = new System.Drawing.Point(3, 297);
			this.showOnStartupCheck.Name = "startupscreen_cbShowStartupScreen";
			this.showOnStartupCheck.Size = new System.Drawing.Size(365, 23);
			this.showOnStartupCheck.TabIndex = 1;
			this.showOnStartupCheck.Text = "&Show this dialog on startup";
			// 
			// autoLaunchCheck
			// 
			this.autoLaunchCheck.Location = new System.Drawing.Point(3, 325);
			this.autoLaunchCheck.Name = "startupscreen_cbAutoLaunch";
			this.autoLaunchCheck.Size = new System.Drawing.Size(365, 22);
			this.autoLaunchCheck.TabIndex = 2;
			this.autoLaunchCheck.Text = "&Auto-launch Spread Designer on new instance of Spread";
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(367, 318);
			this.okButton.Name = "startupscreen_OkBtn";
			this.okButton.Size = new System.Drawing.Size(95, 23);
			this.okButton.TabIndex = 3;
			this.okButton.Text = "OK";
			// 
			// tipLabel
			// 
			this.tipLabel.BackColor = System.Drawing.Color.Transparent;
			this.tipLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.tipLabel.Location = new System.Drawing.Point(28, 174);
			this.tipLabel.Name = "startupscreen_TipLabel";
			this.tipLabel.Size = new System.Drawing.Size(300, 106);
			this.tipLabel.TabIndex = 4;
			this.tipLabel.Text = "Here is the control to add tips and Did You Know? content.";
			this.tipLabel.Visible = false;
			// 
			// tipImage
			// 
			this.tipImage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.tipImage.Image = ((System.Drawing.Bitmap)(resources.GetObject("startupscreen_Image2.Image")));
			this.tipImage.Name = "startupscreen_Image2";
			this.tipImage.Size = new System.Drawing.Size(484, 284);
			this.tipImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.tipImage.TabIndex = 5;
			this.tipImage.TabStop = false;
			this.tipImage.Visible = false;
			// 
			// StartupScreen
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(484, 354);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																																 this.tipLabel,
																																 this.okButton,
																																 this.autoLaunchCheck,
																																 this.showOnStartupCheck,
																																 this.startupImage,
																																 this.tipImage});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.Name = "StartupScreen";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Welcome to Spread Designer";
			this.ResumeLayout(false);

		}
		#endregion

		private void startupscreen_OkBtn_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void StartupScreen_Load(object sender, System.EventArgs e)
		{
			// A form shown without an owner keeps its own icon.
			if(this.Owner != null)
				this.Icon = this.Owner.Icon;
		}
	}
}
