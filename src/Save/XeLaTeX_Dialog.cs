/*
 * Shows the XeLaTeX export options as a fixed dialog with three drop-down lists and a checkbox.
 * The constructor builds the controls and then replaces the designer captions with Translator
 * strings. The Load handler selects the indices stored in Settings.Default. The OK button's click
 * handler stores the current indices back only when the checkbox is ticked. The properties read
 * the combo boxes directly and keep no copies.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SMath.Manager;

namespace DataExchange.Save {
	/// <summary>
	/// Options dialog for the XeLaTeX export. Callers read the choices from the public properties
	/// after it closes.
	/// </summary>
	public class XeLaTeX_Dialog : Form {
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Panel pnlOptions;
		private System.Windows.Forms.Label lblTextLanguage;
		private System.Windows.Forms.ComboBox cbTextLanguage;
		private System.Windows.Forms.Label lblDefinitionSymbol;
		private System.Windows.Forms.ComboBox cbDefinitionSymbol;
		private System.Windows.Forms.Label lblFormulaEnumeration;
		private System.Windows.Forms.ComboBox cbFormulaEnumeration;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.CheckBox cbEnableSaving;

		/// <summary>
		/// InitializeComponent must run first, because every control field is null until it does.
		/// The enumeration items are added here rather than by the designer, so they exist before
		/// Load sets that list's SelectedIndex.
		/// </summary>
		public XeLaTeX_Dialog(SessionProfile sessionProfile) {
			InitializeComponent();
			lblTextLanguage.Text = Translator.GetString("text_language", sessionProfile);
			lblDefinitionSymbol.Text = Translator.GetString("definition_symbol", sessionProfile);
			lblFormulaEnumeration.Text = Translator.GetString("formula_enumeration", sessionProfile);
			// Index 0 is numbered and 1 unnumbered, as Settings.TeX_FormulaEnumeration stores it.
			cbFormulaEnumeration.Items.AddRange(new object[] {
				Translator.GetString("numbered", sessionProfile), Translator.GetString("unnumbered", sessionProfile) });
			btnOk.Text = Translator.GetString("OK", sessionProfile);
			Text = Translator.GetString("options", sessionProfile);
		}
		/// <summary>
		/// Each stored value must be -1 or lie within its list (0-5, 0-2, 0-1), or the
		/// SelectedIndex setter throws ArgumentOutOfRangeException.
		/// </summary>
		void XeLaTeX_DialogLoad(object sender, EventArgs e) {
			cbTextLanguage.SelectedIndex = Settings.Default.TeX_TextLanguage;
			cbDefinitionSymbol.SelectedIndex = Settings.Default.TeX_DefinitionSymbol;
			cbFormulaEnumeration.SelectedIndex = Settings.Default.TeX_FormulaEnumeration;
		}
		/// <summary>
		/// This runs before btnOk's DialogResult closes the form. With the box unticked the stored
		/// defaults stay as they were, but the properties still return this session's choices.
		/// </summary>
		void BtnOkClick(object sender, EventArgs e) {
			if (cbEnableSaving.Checked) {
				Settings.Default.TeX_TextLanguage = cbTextLanguage.SelectedIndex;
				Settings.Default.TeX_DefinitionSymbol = cbDefinitionSymbol.SelectedIndex;
				Settings.Default.TeX_FormulaEnumeration = cbFormulaEnumeration.SelectedIndex;
				Settings.Default.Save();
			}
		}

		/// <summary>0 = Deutsch, 1 = English, 2 = Español, 3 = Italiano, 4 = Русский, 5 = Serbian.</summary>
		public int TextLanguage {
			get { return cbTextLanguage.SelectedIndex; }
		}
		/// <summary>0 = \coloneq, 1 = \eqdef, 2 = "=".</summary>
		public int DefinitionSymbol {
			get { return cbDefinitionSymbol.SelectedIndex; }
		}
		public bool EnumerateFormulas {
			// Index 0 gives true; 1 (unnumbered) or -1 (nothing selected) gives false.
			get { return cbFormulaEnumeration.SelectedIndex == 0; }
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent() {
			this.pnlOptions = new System.Windows.Forms.Panel();
			this.lblTextLanguage = new System.Windows.Forms.Label();
			this.cbTextLanguage = new System.Windows.Forms.ComboBox();
			this.lblDefinitionSymbol = new System.Windows.Forms.Label();
			this.cbDefinitionSymbol = new System.Windows.Forms.ComboBox();
			this.lblFormulaEnumeration = new System.Windows.Forms.Label();
			this.cbFormulaEnumeration = new System.Windows.Forms.ComboBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.cbEnableSaving = new System.Windows.Forms.CheckBox();
			this.pnlOptions.SuspendLayout();
			this.SuspendLayout();
			//
			// lblTextLanguage
			//
			this.lblTextLanguage.Location = new System.Drawing.Point(8, 19);
			this.lblTextLanguage.Name = "lblTextLanguage";
			this.lblTextLanguage.Size = new System.Drawing.Size(140, 17);
			this.lblTextLanguage.Text = "Text language";
			//
			// cbTextLanguage
			//
			this.cbTextLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbTextLanguage.Items.AddRange(new object[] { "Deutsch", "English", "Español", "Italiano", "Русский", "Serbian" });
			this.cbTextLanguage.Location = new System.Drawing.Point(160, 16);
			this.cbTextLanguage.Name = "cbTextLanguage";
			this.cbTextLanguage.Size = new System.Drawing.Size(147, 21);
			this.cbTextLanguage.TabIndex = 1;
			//
			// lblDefinitionSymbol
			//
			this.lblDefinitionSymbol.Location = new System.Drawing.Point(8, 51);
			this.lblDefinitionSymbol.Name = "lblDefinitionSymbol";
			this.lblDefinitionSymbol.Size = new System.Drawing.Size(140, 17);
			this.lblDefinitionSymbol.Text = "Definition symbol";
			//
			// cbDefinitionSymbol
			//
			this.cbDefinitionSymbol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbDefinitionSymbol.Items.AddRange(new object[] { "\\coloneq", "\\eqdef", "=" });
			this.cbDefinitionSymbol.Location = new System.Drawing.Point(160, 48);
			this.cbDefinitionSymbol.Name = "cbDefinitionSymbol";
			this.cbDefinitionSymbol.Size = new System.Drawing.Size(147, 21);
			this.cbDefinitionSymbol.TabIndex = 2;
			//
			// lblFormulaEnumeration
			//
			this.lblFormulaEnumeration.Location = new System.Drawing.Point(8, 83);
			this.lblFormulaEnumeration.Name = "lblFormulaEnumeration";
			this.lblFormulaEnumeration.Size = new System.Drawing.Size(140, 17);
			this.lblFormulaEnumeration.Text = "Formula enumeration";
			//
			// cbFormulaEnumeration
			//
			this.cbFormulaEnumeration.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbFormulaEnumeration.Location = new System.Drawing.Point(160, 80);
			this.cbFormulaEnumeration.Name = "cbFormulaEnumeration";
			this.cbFormulaEnumeration.Size = new System.Drawing.Size(147, 21);
			this.cbFormulaEnumeration.TabIndex = 3;
			//
			// pnlOptions
			//
			this.pnlOptions.BackColor = System.Drawing.SystemColors.Window;
			this.pnlOptions.Controls.Add(this.lblTextLanguage);
			this.pnlOptions.Controls.Add(this.cbTextLanguage);
			this.pnlOptions.Controls.Add(this.lblDefinitionSymbol);
			this.pnlOptions.Controls.Add(this.cbDefinitionSymbol);
			this.pnlOptions.Controls.Add(this.lblFormulaEnumeration);
			this.pnlOptions.Controls.Add(this.cbFormulaEnumeration);
			this.pnlOptions.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlOptions.Location = new System.Drawing.Point(0, 0);
			this.pnlOptions.Name = "pnlOptions";
			this.pnlOptions.Size = new System.Drawing.Size(319, 112);
			this.pnlOptions.TabIndex = 0;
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
			// XeLaTeX_Dialog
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
			this.Name = "XeLaTeX_Dialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Options";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.XeLaTeX_DialogLoad);
			this.pnlOptions.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
