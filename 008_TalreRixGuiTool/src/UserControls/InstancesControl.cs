/*
 * Shows SQL Server instances as root nodes of a tree, with their databases as child nodes, and
 * tracks which instance and database the user has selected. AddInstance or FillInstances creates
 * each instance node with an "In progress..." placeholder child whose Tag is null. FillDbList
 * later replaces those children with database nodes. Selection changes flow through AfterSelect
 * into SelectedInstance and SelectedDb, and a right-click first selects the node under the cursor
 * so the context menu acts on it.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.GuiTool.UserControls {
	public class InstancesControl : UserControl {
		/// <summary>
		/// Indices into imageList, matching the order in which server.png and data.png are keyed in
		/// InitializeComponent.
		/// </summary>
		private const int I_IMAGE_SERVER = 0;
		private const int I_IMAGE_DB = 1;

		private ContextMenuStrip contextMenu;
		public ToolStripMenuItem menuItemRunScheduleWizard;
		internal ToolStripMenuItem menuItemRestore;
		public TreeView treeInstances;
		internal ToolStripMenuItem menuItemEditInstance;
		internal ToolStripMenuItem menuItemBackup;
		private ImageList imageList;
		private IContainer components;

		/// <summary>
		/// components owns imageList and contextMenu, so disposing it releases both.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(InstancesControl));
			treeInstances = new TreeView();
			imageList = new ImageList(components);
			contextMenu = new ContextMenuStrip(components);
			menuItemRunScheduleWizard = new ToolStripMenuItem();
			menuItemEditInstance = new ToolStripMenuItem();
			menuItemBackup = new ToolStripMenuItem();
			menuItemRestore = new ToolStripMenuItem();
			contextMenu.SuspendLayout();
			SuspendLayout();
			//
			// treeInstances
			//
			treeInstances.BorderStyle = BorderStyle.None;
			treeInstances.Dock = DockStyle.Fill;
			treeInstances.ImageIndex = 0;
			treeInstances.ImageList = imageList;
			treeInstances.Location = new Point(0, 2);
			treeInstances.Name = "treeInstances";
			treeInstances.SelectedImageIndex = 0;
			treeInstances.Size = new Size(203, 279);
			treeInstances.TabIndex = 0;
			//
			// imageList
			//
			imageList.ImageStream = (ImageListStreamer)resources.GetObject("imageList.ImageStream");
			imageList.TransparentColor = Color.Transparent;
			imageList.Images.SetKeyName(0, "server.png");
			imageList.Images.SetKeyName(1, "data.png");
			//
			// contextMenu
			//
			contextMenu.Items.AddRange(new ToolStripItem[] { menuItemRunScheduleWizard, menuItemEditInstance, menuItemBackup, menuItemRestore });
			contextMenu.Name = "contextMenu";
			contextMenu.Size = new Size(174, 114);
			//
			// menuItemRunScheduleWizard
			//
			menuItemRunScheduleWizard.Name = "menuItemRunScheduleWizard";
			menuItemRunScheduleWizard.Size = new Size(173, 22);
			menuItemRunScheduleWizard.Text = "Backup &Schedule...";
			//
			// menuItemEditInstance
			//
			menuItemEditInstance.Name = "menuItemEditInstance";
			menuItemEditInstance.Size = new Size(173, 22);
			menuItemEditInstance.Text = "Edit SQL Server";
			//
			// menuItemBackup
			//
			menuItemBackup.Name = "menuItemBackup";
			menuItemBackup.Size = new Size(173, 22);
			menuItemBackup.Text = "&Backup...";
			//
			// menuItemRestore
			//
			menuItemRestore.Name = "menuItemRestore";
			menuItemRestore.Size = new Size(173, 22);
			menuItemRestore.Text = "&Restore...";
			//
			// InstancesControl
			//
			AutoScaleMode = AutoScaleMode.Inherit;
			BackColor = SystemColors.Window;
			Controls.Add(treeInstances);
			DoubleBuffered = true;
			Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
			Name = "InstancesControl";
			Padding = new Padding(0, 2, 0, 0);
			Size = new Size(203, 281);
			contextMenu.ResumeLayout(false);
			ResumeLayout(false);

		}

		#region Properties
		public SqlServersInfo SelectedInstance { get; private set; }
		public DatabaseInfo SelectedDb { get; private set; }
		/// <summary>
		/// A database selection also sets SelectedInstance to its parent, so this is true whenever
		/// an instance or database node is selected.
		/// </summary>
		public bool IsInstanceOrDbSelected {
			get { return SelectedInstance != null || SelectedDb != null; }
		}
		#endregion

		public InstancesControl() {
			InitializeComponent();
			LinkHandlers();
			treeInstances.HideSelection = false;
		}

		private void LinkHandlers() {
			treeInstances.MouseDown += new MouseEventHandler(treeInstances_MouseDown);
			treeInstances.NodeMouseClick += new TreeNodeMouseClickEventHandler(treeInstances_NodeMouseClick);
			treeInstances.AfterSelect += new TreeViewEventHandler(treeInstances_AfterSelect);
		}

		/// <summary>
		/// Databases with NeedBackup false are drawn gray; the rest use the normal window text
		/// color.
		/// </summary>
		public Color GetColorNodeForDb(DatabaseInfo db) {
			return db.NeedBackup ? SystemColors.WindowText : Color.Gray;
		}

		#region event handlers for treeview

		/// <summary>
		/// A right-click does not move the TreeView selection by itself, so this selects the node
		/// under the cursor before NodeMouseClick reads SelectedNode.
		/// </summary>
		private void treeInstances_MouseDown(object sender, MouseEventArgs e) {
			if (e.Button != MouseButtons.Right)
				return;
			TreeNode node = treeInstances.GetNodeAt(e.X, e.Y);
			if (node == null)
				return;
			treeInstances.SelectedNode = node;
		}

		private void treeInstances_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e) {
			if (treeInstances.Nodes.Count == 0 || e.Button != MouseButtons.Right || treeInstances.SelectedNode == null) return;

			//hide context menu for "In progress ..." nodes 
			if (treeInstances.SelectedNode.Tag == null && treeInstances.SelectedNode.Parent != null) return;

			//hide context menu for databases
			bool isInstanceNode = treeInstances.SelectedNode.Tag is SqlServersInfo;
			// Only instance nodes show the schedule and edit items; Restore is always shown, and
			// Backup keeps whatever visibility it already had.
			menuItemRunScheduleWizard.Visible = isInstanceNode;
			menuItemEditInstance.Visible = isInstanceNode;
			menuItemRestore.Visible = true;

			contextMenu.Show(treeInstances, e.Location);
		}

		private void treeInstances_AfterSelect(object sender, TreeViewEventArgs e) {
			SqlServersInfo instance = e.Node.Tag as SqlServersInfo;
			if (instance != null) {
				SelectedInstance = instance;
				SelectedDb = null;
				return;
			}

			DatabaseInfo db = e.Node.Tag as DatabaseInfo;
			if (db != null) {
				// The cast relies on database nodes sitting directly under an instance node, as
				// FillDbList places them.
				SelectedInstance = (SqlServersInfo)e.Node.Parent.Tag;
				SelectedDb = db;
				return;
			}

			// Placeholder nodes, and any other node whose Tag is neither type, clear both
			// selections.
			SelectedInstance = null;
			SelectedDb = null;
		}
		#endregion

		public void FillInstances(SqlServersInfo[] instances) {
			SelectedInstance = null;
			SelectedDb = null;
			treeInstances.Nodes.Clear();

			treeInstances.BeginUpdate();

			foreach (SqlServersInfo instance in instances) {
				AddInstance(instance);
			}

			treeInstances.EndUpdate();

			// Selecting the first node fires AfterSelect, which sets SelectedInstance; ExpandAll
			// then reveals each instance's placeholder child.
			if (treeInstances.Nodes.Count > 0) {
				treeInstances.SelectedNode = treeInstances.Nodes[0];
				treeInstances.ExpandAll();
			}
		}

		public void FillDbList(TreeNode instanceNode, DatabaseInfo[] listDb) {
			// A null node or list leaves the tree unchanged.
			if (instanceNode == null || listDb == null) return;

			treeInstances.BeginUpdate();

			// Removes the placeholder and any earlier database nodes before the new list is added.
			instanceNode.Nodes.Clear();
			foreach (DatabaseInfo db in listDb) {
				TreeNode node = new TreeNode {
					Text = db.Name,
					Tag = db,
					ForeColor = GetColorNodeForDb(db),
					ImageIndex = I_IMAGE_DB,
					SelectedImageIndex = I_IMAGE_DB
				};
				instanceNode.Nodes.Add(node);
			}

			treeInstances.EndUpdate();
		}

		public void AddInstance(SqlServersInfo instance) {
			var node = new TreeNode {
				Text = instance.DisplayName,
				Tag = instance,
				ImageIndex = I_IMAGE_SERVER,
				SelectedImageIndex = I_IMAGE_SERVER
			};
			// The placeholder gives the node an expand button, and NodeMouseClick recognises it by
			// its null Tag and its parent.
			node.Nodes.Add("In progress...");
			treeInstances.Nodes.Add(node);
		}

		/// <summary>
		/// Matches on Name, not DisplayName, ignoring case, and returns null when no root node
		/// matches.
		/// </summary>
		internal TreeNode FindNodeByInstanceName(string instance) {
			foreach (TreeNode node in treeInstances.Nodes) {
				var info = node.Tag as SqlServersInfo;
				if (info != null && string.Compare(info.Name, instance, true) == 0) return node; 
			}
			return null;
		}

		/// <summary>
		/// Searches only the direct children of instanceNode.
		/// </summary>
		internal TreeNode FindDbNodeByName(TreeNode instanceNode, string database) {
			foreach (TreeNode node in instanceNode.Nodes) {
				var info = node.Tag as DatabaseInfo;
				if (info != null && string.Compare(info.Name, database, true) == 0) return node;
			}
			return null;
		}
	}
}
