/*
 * Options dialog for ODT export. The constructor translates the labels for the session, Load fills
 * the check boxes from saved settings, and the evaluate option is disabled while
 * formulas-as-images is checked. OK closes the dialog, and it writes the three choices back to
 * settings only when the default box is checked. The caller reads the current choices through the
 * three read-only properties.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SMath.Controls;
using SMath.Manager;

namespace DataExchange.Save {
	public class ODT_Dialog : Form {
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Panel pnlOptions;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.CheckBox cbImageForMath;
		private System.Windows.Forms.CheckBox cbImageForText;
		private System.Windows.Forms.CheckBox cbEvaluateEquations;
		private System.Windows.Forms.CheckBox cbEnableSaving;

		/// <summary>
		/// The set-as-default box keeps its designer text; only the other labels and the window
		/// title are translated.
		/// </summary>
		public ODT_Dialog(SessionProfile sessionProfile) {
			InitializeComponent();
			cbImageForMath.Text = Translator.GetString("image_math", sessionProfile);
			cbImageForText.Text = Translator.GetString("image_text", sessionProfile);
			cbEvaluateEquations.Text = Translator.GetString("evaluate_equations", sessionProfile);
			btnOk.Text = Translator.GetString("OK", sessionProfile);
			Text = Translator.GetString("options", sessionProfile);
		}
		void PnlOptionsPaint(object sender, PaintEventArgs e) {
			// Draws a one-pixel light gray separator along the bottom edge of the white options
			// panel.
			e.Graphics.DrawLine(Pens.LightGray, 0, pnlOptions.Height - 1, pnlOptions.Width, pnlOptions.Height - 1);
			base.OnPaint(e);

		}
		void ODT_DialogLoad(object sender, EventArgs e) {
			cbEvaluateEquations.Checked = Settings.Default.ODT_EvaluateEquations;
			cbImageForMath.Checked = Settings.Default.ODT_ImageForMath;
			cbImageForText.Checked = Settings.Default.ODT_ImageForText;

			cbEvaluateEquations.Enabled = !cbImageForMath.Checked;
		}
		void BtnOkClick(object sender, EventArgs e) {
			// When this box is unchecked, the choices apply only to this export through the
			// properties, and the stored defaults stay unchanged.
			if (cbEnableSaving.Checked) {
				Settings.Default.ODT_EvaluateEquations = cbEvaluateEquations.Checked;
				Settings.Default.ODT_ImageForMath = cbImageForMath.Checked;
				Settings.Default.ODT_ImageForText = cbImageForText.Checked;
				Settings.Default.Save();
			}
		}
		void cbImageForMathCheckedChanged(object sender, EventArgs e) {
			cbEvaluateEquations.Enabled = !cbImageForMath.Checked;
		}

		public bool UseImageForMath {
			get { return cbImageForMath.Checked; }
		}
		public bool UseImageForText {
			get { return cbImageForText.Checked; }
		}
		public bool EvaluateEquations {
			get {
				// Formulas saved as images force evaluation off, whatever the disabled checkbox shows.
				if (cbImageForMath.Checked) { return false; }
				return cbEvaluateEquations.Checked;
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// btnOk carries DialogResult.OK, so a click runs BtnOkClick and then closes the dialog.
		/// </summary>
		private void InitializeComponent() {
			this.cbImageForMath = new System.Windows.Forms.CheckBox();
			this.cbImageForText = new System.Windows.Forms.CheckBox();
			this.cbEvaluateEquations = new System.Windows.Forms.CheckBox();
			this.pnlOptions = new System.Windows.Forms.Panel();
			this.btnOk = new System.Windows.Forms.Button();
			this.cbEnableSaving = new System.Windows.Forms.CheckBox();
			this.pnlOptions.SuspendLayout();
			this.SuspendLayout();
			//
			// cbImageForMath
			//
			this.cbImageForMath.AutoSize = true;
			this.cbImageForMath.Location = new System.Drawing.Point(8, 16);
			this.cbImageForMath.Name = "cbImageForMath";
			this.cbImageForMath.Size = new System.Drawing.Size(143, 17);
			this.cbImageForMath.TabIndex = 1;
			this.cbImageForMath.Text = "Save formulas as images";
			this.cbImageForMath.UseVisualStyleBackColor = true;
			this.cbImageForMath.CheckedChanged += new System.EventHandler(this.cbImageForMathCheckedChanged);
			//
			// cbImageForText
			//
			this.cbImageForText.AutoSize = true;
			this.cbImageForText.Location = new System.Drawing.Point(8, 48);
			this.cbImageForText.Name = "cbImageForText";
			this.cbImageForText.Size = new System.Drawing.Size(126, 17);
			this.cbImageForText.TabIndex = 2;
			this.cbImageForText.Text = "Save texts as images";
			this.cbImageForText.UseVisualStyleBackColor = true;
			//
			// cbEvaluateEquations
			//
			this.cbEvaluateEquations.AutoSize = true;
			this.cbEvaluateEquations.Location = new System.Drawing.Point(8, 80);
			this.cbEvaluateEquations.Name = "cbEvaluateEquations";
			this.cbEvaluateEquations.Size = new System.Drawing.Size(117, 17);
			this.cbEvaluateEquations.TabIndex = 3;
			this.cbEvaluateEquations.Text = "Evaluate equations";
			this.cbEvaluateEquations.UseVisualStyleBackColor = true;
			//
			// pnlOptions
			//
			this.pnlOptions.BackColor = System.Drawing.SystemColors.Window;
			this.pnlOptions.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.pnlOptions.Controls.Add(this.cbImageForMath);
			this.pnlOptions.Controls.Add(this.cbImageForText);
			this.pnlOptions.Controls.Add(this.cbEvaluateEquations);
			this.pnlOptions.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlOptions.ForeColor = System.Drawing.SystemColors.ControlText;
			this.pnlOptions.Location = new System.Drawing.Point(0, 0);
			this.pnlOptions.Margin = new System.Windows.Forms.Padding(1);
			this.pnlOptions.Name = "pnlOptions";
			this.pnlOptions.Padding = new System.Windows.Forms.Padding(1);
			this.pnlOptions.Size = new System.Drawing.Size(319, 112);
			this.pnlOptions.TabIndex = 0;
			this.pnlOptions.Paint += new System.Windows.Forms.PaintEventHandler(this.PnlOptionsPaint);
			//
			// btnOk
			//
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(232, 120);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 5;
			this.btnOk.Text = "OK";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new System.EventHandler(this.BtnOkClick);
			//
			// cbEnableSaving
			//
			this.cbEnableSaving.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.cbEnableSaving.Location = new System.Drawing.Point(8, 120);
			this.cbEnableSaving.Name = "cbEnableSaving";
			this.cbEnableSaving.Size = new System.Drawing.Size(216, 24);
			this.cbEnableSaving.TabIndex = 4;
			this.cbEnableSaving.Text = "set options as default";
			this.cbEnableSaving.UseVisualStyleBackColor = true;
			//
			// ODT_Dialog
			//
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.ClientSize = new System.Drawing.Size(319, 150);
			this.Controls.Add(this.cbEnableSaving);
			this.Controls.Add(this.pnlOptions);
			this.Controls.Add(this.btnOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ODT_Dialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Options";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.ODT_DialogLoad);
			this.pnlOptions.ResumeLayout(false);
			this.pnlOptions.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
