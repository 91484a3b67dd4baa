/*
 * Lists the custom object templates (".obt" files) in the configured template folder and lets the
 * user delete one, change its icon, or toggle its locked state. A template is locked when its base
 * name ends in "_LOCKED", and its icon is a sibling ".ico" file under the base name without that
 * suffix. Each handler reads the selected item's FileInfo first, then clears the list and releases
 * its images, changes files on disk, and finally rebuilds the whole list with ReloadCustomObjects.
 * No state is kept between calls except what the list items and their Tag values hold.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Garvaren.Management.Properties;

namespace Garvaren.Management.UI
{
    /// <summary>
    /// Custom Objects management form.
    /// </summary>
    public class CustomObjectManagementDialog : GARVARENBaseDialog
    {
        private System.ComponentModel.IContainer components;
        private Garvaren.Management.UI.Controls.GARVARENButton u_ok;
        /// <summary>
        /// Each item shows the template name without ".obt" and its last write time, keeps the
        /// template's FileInfo in Tag, and has a yellow background when the template is locked.
        /// </summary>
        private System.Windows.Forms.ListView u_objectList;
        private System.Windows.Forms.ColumnHeader u_nameColumn;
        private System.Windows.Forms.ColumnHeader u_dateColumn;
        private Garvaren.Management.UI.Controls.GARVARENButton u_deleteObject;
        private Garvaren.Management.UI.Controls.GARVARENButton u_changeIcon;
        /// <summary>
        /// Shows the lock state of the selected template; changing it by hand renames the
        /// template's ".obt" file.
        /// </summary>
        private System.Windows.Forms.CheckBox u_readOnly;

        /// <summary>
        /// Accessor for Design Mode flag
        /// </summary>
        public bool DesignMode
        {
            // True only when the current process is named "devenv", so the Load handler skips file
            // system access while the form is hosted in the designer.
            get { return System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("devenv"); }
        }
        
        /// <summary>
        /// Default Constructor
        /// </summary>
        public CustomObjectManagementDialog()
        {
            InitializeComponent();            
        }

        #region Private methods

        /// <summary>
        /// Actions to perform on loading the form.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Argument list.</param>
        private void CustomObjectManagementDialog_Load(object sender, EventArgs e)
        {
            if (!DesignMode)
            {
                // Fills the list once when the form opens.
                ReloadCustomObjects();
            }
        }
        
        /// <summary>
        /// Reload Custom Objects.
        /// </summary>
        private void ReloadCustomObjects()
        {
            u_objectList.Items.Clear();

            // Releases the icons from the previous load before a fresh ImageList is created, so a
            // reload does not keep old bitmaps alive.
            ClearImagesAndItems();

            u_objectList.SmallImageList = new ImageList();
            
            // Advances only when an icon is actually added, so each item's ImageIndex matches the
            // position of its own bitmap; items without an icon keep the default index.
            int iconIndex = 0;
            // Get custom object templates
            string[] objectFiles = Directory.GetFiles(GarvarenEnvironment.Current.ObjectTemplatePath);            
            if ((objectFiles != null) && (objectFiles.Length > 0))
            {
                foreach (string objFile in objectFiles)
                {
                    FileInfo objInfo = new FileInfo(objFile);
                    // The comparison is exact and case-sensitive, so only files whose extension is
                    // exactly ".obt" are listed.
                    if (objInfo.Extension == ".obt")
                    {
                        // Get base part of file path/name
                        string baseFileName = objInfo.FullName.Substring(0, objInfo.FullName.Length - 4);
                        // Formatted with the environment's format culture rather than the thread's
                        // current culture.
                        string objectDate = objInfo.LastWriteTime.ToString(GarvarenEnvironment.Current.FormatCulture);

                        ListViewItem objectItem = new ListViewItem(new string[] {objInfo.Name.Substring(0,objInfo.Name.Length - 4), 
                                                                                    objectDate});
                        objectItem.Tag = objInfo;
                        
                        if (baseFileName.EndsWith("_LOCKED"))
                        {
                            objectItem.BackColor = Color.Yellow;
                        }

                        // add image if found
                        string imageName = baseFileName;
                        if (imageName.EndsWith("_LOCKED"))
                        {
                            // Strips the 7-character "_LOCKED" suffix, e.g. ".../Pump_LOCKED"
                            // becomes ".../Pump", so locked and unlocked templates use the same
                            // ".ico" file.
                            imageName = baseFileName.Substring(0, baseFileName.Length - 7);
                        }

                        if (File.Exists(imageName + ".ico"))
                        {                        
                            FileStream filestream = File.Open(imageName + ".ico", FileMode.Open, FileAccess.Read);
                            // The bitmap is added to the image list before the stream is closed.
                            Bitmap bmpImage = new Bitmap(filestream, false);
                            u_objectList.SmallImageList.Images.Add(bmpImage);                            
                            filestream.Close();

                            objectItem.ImageIndex = iconIndex;
                            iconIndex++;
                        }

                        u_objectList.Items.Add(objectItem);
                    }                    
                }
            }
        }

        private void ClearImagesAndItems()
        {
            // Shows a wait cursor while images are released.
            Cursor.Current = Cursors.WaitCursor;

            u_objectList.Items.Clear();

            if (u_objectList.SmallImageList != null)
            {
                foreach (object img in u_objectList.SmallImageList.Images)
                {
                    if (img is Bitmap)
                    {
                        ((Bitmap)img).Dispose();
                    }
                }

                u_objectList.SmallImageList.Images.Clear();
                u_objectList.SmallImageList.Dispose();
                // Set to null so a later call skips this block until ReloadCustomObjects assigns a
                // new ImageList.
                u_objectList.SmallImageList = null;

                // give enough time to dispose unmanaged objects and free resources
                System.Threading.Thread.Sleep(5000);
                GC.Collect();

                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Actions for button click event of Delete Custom Object.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Argument list.</param>
        private void u_deleteObject_Click(object sender, EventArgs e)
        {            
            // The list uses MultiSelect = false, so this runs only when a row is selected.
            if (u_objectList.SelectedItems.Count == 1)
            {
                // The FileInfo is taken before ClearImagesAndItems empties the list, because the
                // selection is lost once the items are removed.
                FileInfo objectInfo = (FileInfo)u_objectList.SelectedItems[0].Tag;
                string baseFileNameWithExtension = objectInfo.FullName.Substring(0, objectInfo.FullName.Length - 4);
                // The display name without ".obt" is used both in the confirmation text and as the
                // search pattern for deletion.
                string baseFileName = objectInfo.Name.Substring(0, objectInfo.Name.Length - 4);

                // Uses YesNo, which ShowGARVARENMessageBox routes to the standard MessageBox, so
                // the result is Yes or No.
                DialogResult result = GARVARENMessageBox.ShowGARVARENMessageBox(string.Format(Resources.ConfirmCustomShapeDelete, baseFileName), 
                                                                    GarvarenEnvironment.Current.ProductName, MessageBoxButtons.YesNo);

                if (result == DialogResult.Yes)
                {
                    // The list is emptied and its images are disposed before any files are
                    // removed.
                    ClearImagesAndItems();

                    // delete all files with the supplied base name
                    string[] fileList = Directory.GetFiles(GarvarenEnvironment.Current.ObjectTemplatePath, baseFileName + ".*");

                    // Removes every file in the template folder whose name is the base name plus
                    // any extension, e.g. "Pump.obt" and "Pump.ico" for an unlocked template
                    // "Pump".
                    if ((fileList != null) && (fileList.Length > 0))
                    {
                        for (int idx = 0; idx < fileList.Length; idx++)
                        {
                            // Clears attributes such as read-only so File.Delete can remove the
                            // file.
                            File.SetAttributes(fileList[idx], FileAttributes.Normal);
                            File.Delete(fileList[idx]);
                        }
                    }

                    // reload the list
                    ReloadCustomObjects();
                }
            }
        }

        /// <summary>
        /// Actions for button click event Custom Objects change icon button
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Argument list.</param>
        private void u_changeIcon_Click(object sender, EventArgs e)
        {
            if (u_objectList.SelectedItems.Count == 1)
            {
                FileInfo objectInfo = (FileInfo)u_objectList.SelectedItems[0].Tag;
                string baseFileNameWithExtension = objectInfo.FullName.Substring(0, objectInfo.FullName.Length - 4);                
                
                string objectName = baseFileNameWithExtension;
                // The icon belongs to the unlocked name, so "_LOCKED" is removed before building
                // the ".ico" path.
                if (objectName.EndsWith("_LOCKED"))
                {
                    objectName = baseFileNameWithExtension.Substring(0, baseFileNameWithExtension.Length - 7);
                }

                ClearImagesAndItems();

                // Returns an empty string when the user cancels or picks a file that is not ".bmp"
                // or ".ico", and no file is touched in that case.
                string imageFileName = GetIconSelection();
                
                if ((imageFileName.Length > 0) && File.Exists(imageFileName))
                {
                    // change the icon
                    string destFileName = objectName + ".ico";

                    if (File.Exists(destFileName))
                    {
                        // Clears attributes before deleting the existing icon so a read-only file
                        // can be replaced.
                        File.SetAttributes(destFileName, FileAttributes.Normal);
                        File.Delete(destFileName);
                    }

                    File.Copy(imageFileName, destFileName, true);
                }

                // reload the list
                ReloadCustomObjects();
            }            
        }
        
        /// <summary>
        /// Actions for button click event Custom Object OK button.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Argument list.</param>
        private void u_ok_Click(object sender, EventArgs e)
        {            
            // Setting DialogResult makes ShowDialog return OK to the caller.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Gets ToolSet Icon file name.
        /// </summary>
        /// <returns>Name of the icon selected.</returns>
        public static string GetIconSelection()
        {
            // Stays empty unless a valid file is picked; callers test its Length.
            string iconName = "";

            string initialFolder = GarvarenEnvironment.Current.IconsPath;

            OpenFileDialog openIconFile = new OpenFileDialog();
            openIconFile.DefaultExt = "*.bmp";
            openIconFile.Filter = Resources.IDS_CUSTOM_SHAPE_FILE_FILTER;
            openIconFile.InitialDirectory = initialFolder;
            openIconFile.Title = Resources.IDS_CUSTOM_SHAPE_FILE_TITLE;
            
            if (openIconFile.ShowDialog() == DialogResult.OK)
            {
                // Make sure they picked right type.
                string fileExt = Path.GetExtension(openIconFile.FileName);
                // The extension check ignores case because both sides are upper-cased, e.g.
                // "LOGO.Ico" is accepted.
                if (fileExt.ToUpper() == ".BMP" || fileExt.ToUpper() == ".ICO")
                {
                    iconName = openIconFile.FileName;
                }
            }

            return iconName;
        }

        /// <summary>
        /// Event handling for readonly checkbox changed event
        /// </summary>
        /// <param name="sender">Sender Object.</param>
        /// <param name="e">Argumencts.</param>
        private void u_readOnly_CheckedChanged(object sender, EventArgs e)
        {
            if (u_objectList.SelectedItems.Count == 1)
            {
                // The FileInfo is read before the list is cleared, because clearing also clears
                // the selection.
                FileInfo objectInfo = (FileInfo)u_objectList.SelectedItems[0].Tag;

                ClearImagesAndItems();

                string baseFileNameWithExtension = objectInfo.FullName.Substring(0, objectInfo.FullName.Length - 4);
                string baseFileName = objectInfo.Name.Substring(0, objectInfo.Name.Length - 4);
                string objectName = baseFileNameWithExtension;

                if (objectName.EndsWith("_LOCKED"))
                {
                    objectName = baseFileNameWithExtension.Substring(0, baseFileNameWithExtension.Length - 7);
                }

                // The new name is built from the unlocked name plus the checkbox state, e.g.
                // checking the box on "Pump.obt" gives "Pump_LOCKED.obt", and unchecking it on
                // "Pump_LOCKED.obt" gives "Pump.obt".
                if (u_readOnly.Checked)
                {
                    objectName = objectName + "_LOCKED";
                }

                // change the OBT file name
                File.SetAttributes(baseFileNameWithExtension + ".obt", FileAttributes.Normal);
                // The rename is done as a copy followed by a delete of the old ".obt" file; the
                // ".ico" keeps its unlocked name, so the icon stays linked.
                File.Copy(baseFileNameWithExtension + ".obt", objectName + ".obt");
                File.Delete(baseFileNameWithExtension + ".obt");
                   
                // reload the list
                ReloadCustomObjects();
            }
        }

        /// <summary>
        /// Event handling for list selected index changed
        /// </summary>        
        /// <param name="sender">Sender Object.</param>
        /// <param name="e">Argumencts.</param>
        private void u_objectList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (u_objectList.SelectedItems.Count == 1)
            {
                FileInfo objectInfo = (FileInfo)u_objectList.SelectedItems[0].Tag;

                // Detaches the CheckedChanged handler while the checkbox is synced to the selected
                // row, so setting Checked from code does not rename the template.
                u_readOnly.CheckedChanged -= new System.EventHandler(u_readOnly_CheckedChanged);
                // The yellow background set by ReloadCustomObjects is how a locked template is
                // recognised here.
                if (u_objectList.SelectedItems[0].BackColor == System.Drawing.Color.Yellow)
                {
                    u_readOnly.Checked = true;
                }
                else
                {
                    u_readOnly.Checked = false;
                }
                // Reattached so that later user clicks on the checkbox rename the template again.
                u_readOnly.CheckedChanged += new System.EventHandler(u_readOnly_CheckedChanged);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // Disposes the components created by the designer code.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomObjectManagementDialog));
            this.u_ok = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_objectList = new System.Windows.Forms.ListView();
            this.u_nameColumn = new System.Windows.Forms.ColumnHeader();
            this.u_dateColumn = new System.Windows.Forms.ColumnHeader();
            this.u_deleteObject = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_changeIcon = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_readOnly = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // u_ok
            // 
            resources.ApplyResources(this.u_ok, "u_ok");
            this.u_ok.Name = "u_ok";
            this.u_ok.UseVisualStyleBackColor = true;
            this.u_ok.Click += new System.EventHandler(this.u_ok_Click);
            // 
            // u_objectList
            // 
            resources.ApplyResources(this.u_objectList, "u_objectList");
            this.u_objectList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.u_nameColumn,
            this.u_dateColumn});
            this.u_objectList.FullRowSelect = true;
            this.u_objectList.MultiSelect = false;
            this.u_objectList.Name = "u_objectList";
            this.u_objectList.UseCompatibleStateImageBehavior = false;
            this.u_objectList.View = System.Windows.Forms.View.Details;
            this.u_objectList.SelectedIndexChanged += new System.EventHandler(this.u_objectList_SelectedIndexChanged);
            // 
            // u_nameColumn
            // 
            resources.ApplyResources(this.u_nameColumn, "u_nameColumn");
            // 
            // u_dateColumn
            // 
            resources.ApplyResources(this.u_dateColumn, "u_dateColumn");
            // 
            // u_deleteObject
            // 
            resources.ApplyResources(this.u_deleteObject, "u_deleteObject");
            this.u_deleteObject.Name = "u_deleteObject";
            this.u_deleteObject.UseVisualStyleBackColor = true;
            this.u_deleteObject.Click += new System.EventHandler(this.u_deleteObject_Click);
            // 
            // u_changeIcon
            // 
            resources.ApplyResources(this.u_changeIcon, "u_changeIcon");
            this.u_changeIcon.Name = "u_changeIcon";
            this.u_changeIcon.UseVisualStyleBackColor = true;
            this.u_changeIcon.Click += new System.EventHandler(this.u_changeIcon_Click);
            // 
            // u_readOnly
            // 
            resources.ApplyResources(this.u_readOnly, "u_readOnly");
            this.u_readOnly.Name = "u_readOnly";
            this.u_readOnly.UseVisualStyleBackColor = true;
            this.u_readOnly.CheckedChanged += new System.EventHandler(this.u_readOnly_CheckedChanged);
            // 
            // CustomObjectManagementDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.u_readOnly);
            this.Controls.Add(this.u_changeIcon);
            this.Controls.Add(this.u_deleteObject);
            this.Controls.Add(this.u_objectList);
            this.Controls.Add(this.u_ok);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "CustomObjectManagementDialog";
            this.Load += new System.EventHandler(this.CustomObjectManagementDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #endregion
    }
}
