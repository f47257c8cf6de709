/*
 * Shows a list of disk names, one node per drive or root folder, sorted without regard to case.
 * OK, Enter or a double-click on a node closes it with DialogResult.OK, and the caller then reads
 * the focused node's Tag.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace AddinExpress.AddIns.xlFindBrokenLinks
{
    /// <summary>
    /// Lists the machine's disks; the focused node's Tag is the name of the disk chosen with OK.
    /// </summary>
    public class DialogSelectDisk : Form
    {
        public TreeList treeList1;
        private TreeListColumn treeListColumn1;
        private SimpleButton btnOK;
        private SimpleButton btnCancel;

        public DialogSelectDisk()
        {
            InitializeComponent();
            treeList1.BeginUnboundLoad();
            // The disks as the results show them: drive names where paths have drive letters, else
            // the folders at the root of the file system, which Excel reports as \\folder.
            bool letters = Path.DirectorySeparatorChar == '\\';
            string[] disks = letters ? Environment.GetLogicalDrives() : Directory.GetDirectories("/");
            Array.Sort(disks, StringComparer.OrdinalIgnoreCase);
            foreach (string disk in disks)
            {
                // On Unix the root folder /home gives Path.GetFileName "home", so the node is
                // named \\home.
                string name = letters ? disk : @"\\" + Path.GetFileName(disk);
                TreeListNode node = treeList1.AppendNode(new object[] { name }, null);
                node.Tag = name;
            }
            treeList1.EndUnboundLoad();
            // With no disks nothing is focused and OK stays disabled, so the dialog can then only
            // be cancelled, and OK never returns without a focused node.
            if (treeList1.Nodes.Count > 0)
                treeList1.FocusedNode = treeList1.Nodes[0];
            btnOK.Enabled = treeList1.Nodes.Count > 0;
        }

        private void InitializeComponent()
        {
            this.treeList1 = new DevExpress.XtraTreeList.TreeList();
            this.treeListColumn1 = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.btnOK = new DevExpress.XtraEditors.SimpleButton();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            // 
            // treeList1
            // 
            this.treeList1.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeListColumn1});
            this.treeList1.Location = new System.Drawing.Point(8, 8);
            this.treeList1.Name = "treeList1";
            this.treeList1.OptionsView.ShowColumns = false;
            this.treeList1.Size = new System.Drawing.Size(244, 160);
            this.treeList1.DoubleClick += new System.EventHandler(this.treeList1_DoubleClick);
            // 
            // treeListColumn1
            // 
            this.treeListColumn1.Caption = "Disk";
            this.treeListColumn1.FieldName = "Disk";
            this.treeListColumn1.OptionsColumn.AllowEdit = false;
            this.treeListColumn1.Visible = true;
            this.treeListColumn1.VisibleIndex = 0;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(96, 176);
            this.btnOK.Size = new System.Drawing.Size(75, 26);
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(177, 176);
            this.btnCancel.Size = new System.Drawing.Size(75, 26);
            this.btnCancel.Text = "Cancel";
            // 
            // DialogSelectDisk
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(260, 210);
            this.Controls.Add(this.treeList1);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DialogSelectDisk";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select disk";
        }

        private void treeList1_DoubleClick(object sender, EventArgs e)
        {
            // A double-click on empty space with no focused node leaves the dialog open.
            if (treeList1.FocusedNode != null)
                DialogResult = DialogResult.OK;
        }
    }
}
