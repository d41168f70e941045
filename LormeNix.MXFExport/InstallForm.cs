/*
 * A modal dialog lets the user pick one entry from a list of product names and choose a target
 * folder, then closes with OK or Cancel. The caller fills it with SetValues before ShowDialog and
 * reads the choices back with GetValues once the dialog returns OK. The browse button opens a
 * folder picker that starts from the typed path and writes the chosen folder back into the text
 * box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LormeNix.MXFExport
{
  public class InstallForm : Form
  {
    private IContainer components;
    private Label label_RevitIniPath;
    private Button button_BrowseInstallationPath;
    private Label label_InstallationPath;
    private TextBox textBox_InstallationPath;
    private Button button_Install;
    private Button button_Cancel;
    private Label label_Message;
    /// <summary>
    /// As a DropDownList, this combo box accepts no typed text, so its selection is always one of
    /// the items added in SetValues.
    /// </summary>
    private ComboBox comboBox_RevitInstalls;

    public InstallForm()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Fills the version list and the default target folder before the form is shown. An empty list
    /// makes the SelectedIndex assignment throw.
    /// </summary>
    public void SetValues(List<string> products, string installPath)
    {
      foreach(string s in products)
      {
        comboBox_RevitInstalls.Items.Add(s);
      }

      comboBox_RevitInstalls.SelectedIndex = 0;
      textBox_InstallationPath.Text = installPath;
    }

    /// <summary>
    /// The index is a position in the list passed to SetValues, so the caller must look up the
    /// product in that same order.
    /// </summary>
    public void GetValues(ref int productIndex, ref string installPath)
    {
      // SetValues selects item 0, and the drop-down list cannot be cleared, so this index is not
      // -1 once SetValues has run with a non-empty list.
      productIndex = comboBox_RevitInstalls.SelectedIndex;
      installPath = textBox_InstallationPath.Text;
    }

    private void button_BrowseInstallationPath_Click(object sender, EventArgs e)
    {
      // The current text serves as the picker's starting folder and as the fallback result.
      string path = textBox_InstallationPath.Text;

      FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
      // With My Computer as the root, the user can browse every drive.
      folderBrowserDialog.RootFolder = Environment.SpecialFolder.MyComputer;

      folderBrowserDialog.SelectedPath = path;
      folderBrowserDialog.Description = "Select location to installation files";
      folderBrowserDialog.ShowNewFolderButton = true;

      //Show the dialog and get result.
      DialogResult result = folderBrowserDialog.ShowDialog();
      // Cancelling the dialog keeps the path that was there, so the text box is rewritten
      // unchanged.
      if (result == DialogResult.OK)
      {
        path = folderBrowserDialog.SelectedPath;
      }

      textBox_InstallationPath.Text = path;
    }

    private void button_Install_Click(object sender, EventArgs e)
    {
      // Setting DialogResult closes the modal form, and ShowDialog returns this value to the
      // caller.
      DialogResult = System.Windows.Forms.DialogResult.OK;
    }

    private void button_Cancel_Click(object sender, EventArgs e)
    {
      // The caller then sees Cancel from ShowDialog and reads nothing back.
      DialogResult = System.Windows.Forms.DialogResult.Cancel;
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // InitializeComponent never assigns components, so it stays null here and only the base
      // class cleanup runs.
      if (disposing && (this.components != null))
      {
        this.components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.label_RevitIniPath = new System.Windows.Forms.Label();
      this.button_BrowseInstallationPath = new System.Windows.Forms.Button();
      this.label_InstallationPath = new System.Windows.Forms.Label();
      this.textBox_InstallationPath = new System.Windows.Forms.TextBox();
      this.button_Install = new System.Windows.Forms.Button();
      this.button_Cancel = new System.Windows.Forms.Button();
      this.label_Message = new System.Windows.Forms.Label();
      this.comboBox_RevitInstalls = new System.Windows.Forms.ComboBox();
      this.SuspendLayout();
      // 
      // label_RevitIniPath
      // 
      this.label_RevitIniPath.AutoSize = true;
      this.label_RevitIniPath.Location = new System.Drawing.Point(16, 42);
      this.label_RevitIniPath.Name = "label_RevitIniPath";
      this.label_RevitIniPath.Size = new System.Drawing.Size(90, 13);
      this.label_RevitIniPath.TabIndex = 1;
      this.label_RevitIniPath.Text = "Revit Installations";
      // 
      // button_BrowseInstallationPath
      // 
      this.button_BrowseInstallationPath.Location = new System.Drawing.Point(550, 75);
      this.button_BrowseInstallationPath.Name = "button_BrowseInstallationPath";
      this.button_BrowseInstallationPath.Size = new System.Drawing.Size(26, 23);
      this.button_BrowseInstallationPath.TabIndex = 5;
      this.button_BrowseInstallationPath.Text = "...";
      this.button_BrowseInstallationPath.UseVisualStyleBackColor = true;
      this.button_BrowseInstallationPath.Click += new System.EventHandler(this.button_BrowseInstallationPath_Click);
      // 
      // label_InstallationPath
      // 
      this.label_InstallationPath.AutoSize = true;
      this.label_InstallationPath.Location = new System.Drawing.Point(17, 79);
      this.label_InstallationPath.Name = "label_InstallationPath";
      this.label_InstallationPath.Size = new System.Drawing.Size(82, 13);
      this.label_InstallationPath.TabIndex = 4;
      this.label_InstallationPath.Text = "Installation Path";
      // 
      // textBox_InstallationPath
      // 
      this.textBox_InstallationPath.Location = new System.Drawing.Point(116, 75);
      this.textBox_InstallationPath.Name = "textBox_InstallationPath";
      this.textBox_InstallationPath.Size = new System.Drawing.Size(428, 20);
      this.textBox_InstallationPath.TabIndex = 3;
      // 
      // button_Install
      // 
      this.button_Install.Location = new System.Drawing.Point(420, 126);
      this.button_Install.Name = "button_Install";
      this.button_Install.Size = new System.Drawing.Size(75, 23);
      this.button_Install.TabIndex = 6;
      this.button_Install.Text = "Install";
      this.button_Install.UseVisualStyleBackColor = true;
      this.button_Install.Click += new System.EventHandler(this.button_Install_Click);
      // 
      // button_Cancel
      // 
      this.button_Cancel.Location = new System.Drawing.Point(501, 126);
      this.button_Cancel.Name = "button_Cancel";
      this.button_Cancel.Size = new System.Drawing.Size(75, 23);
      this.button_Cancel.TabIndex = 7;
      this.button_Cancel.Text = "Cancel";
      this.button_Cancel.UseVisualStyleBackColor = true;
      this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
      // 
      // label_Message
      // 
      this.label_Message.AutoSize = true;
      this.label_Message.Location = new System.Drawing.Point(18, 108);
      this.label_Message.MaximumSize = new System.Drawing.Size(300, 0);
      this.label_Message.Name = "label_Message";
      this.label_Message.Size = new System.Drawing.Size(0, 13);
      this.label_Message.TabIndex = 8;
      // 
      // comboBox_RevitInstalls
      // 
      this.comboBox_RevitInstalls.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBox_RevitInstalls.FormattingEnabled = true;
      this.comboBox_RevitInstalls.Location = new System.Drawing.Point(116, 39);
      this.comboBox_RevitInstalls.Name = "comboBox_RevitInstalls";
      this.comboBox_RevitInstalls.Size = new System.Drawing.Size(427, 21);
      this.comboBox_RevitInstalls.TabIndex = 9;
      // 
      // InstallForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(583, 160);
      this.Controls.Add(this.comboBox_RevitInstalls);
      this.Controls.Add(this.label_Message);
      this.Controls.Add(this.button_Cancel);
      this.Controls.Add(this.button_Install);
      this.Controls.Add(this.button_BrowseInstallationPath);
      this.Controls.Add(this.label_InstallationPath);
      this.Controls.Add(this.textBox_InstallationPath);
      this.Controls.Add(this.label_RevitIniPath);
      this.Name = "InstallForm";
      this.Text = "LormeNix MXFExport Tool Installation";
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion
  }
}
