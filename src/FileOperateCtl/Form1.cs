/*
 * Shows, as a modal dialog, the texts saved in the zlbtemp subfolder of the system folder, listed
 * by their .ini titles and save times. It hands the chosen one back to the caller through the
 * public fileName field. On load, each .ini with a non-empty info/BiaoTi entry becomes a row whose
 * second column holds the file's base name. The OK button and double-click rebuild the ZW.tmp path
 * from that base name. The delete button removes both files of each selected row and reloads, and
 * column clicks sort the rows through ListViewItemComparer.
 */
using System;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;


namespace PRITATO.UserControl.FileOperateCtl
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.Button button2;
		[System.Runtime.InteropServices.DllImport("kernel32")]
		public static extern int GetPrivateProfileString(string section, string key,
			string def, StringBuilder retVal, int size, string filePath);
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Stays empty unless a row is confirmed or double-clicked; GetZhenWen treats an empty
		/// value as no choice.
		/// </summary>
		public string fileName ="";
		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
            this.label1 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader2 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(9, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(447, 16);
            this.label1.TabIndex = 1;
            this.label1.Text = "存在的正文   (使用Ctrl或者Shift可以进行多条记录的选择)";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(88, 256);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(72, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "确 定";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(192, 256);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(72, 23);
            this.button2.TabIndex = 3;
            this.button2.Text = "取 消";
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(408, 256);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(72, 23);
            this.button3.TabIndex = 4;
            this.button3.Text = "删  除";
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // listView1
            // 
            this.listView1.BackColor = System.Drawing.SystemColors.HighlightText;
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.listView1.FullRowSelect = true;
            this.listView1.Location = new System.Drawing.Point(8, 24);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(472, 224);
            this.listView1.TabIndex = 5;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.DoubleClick += new System.EventHandler(this.listView1_DoubleClick);
            this.listView1.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView1_ColumnClick);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "  标题";
            this.columnHeader1.Width = 312;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "保存时间";
            this.columnHeader2.Width = 134;
            // 
            // Form1
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BackColor = System.Drawing.Color.CornflowerBlue;
            this.ClientSize = new System.Drawing.Size(488, 285);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "请选择要恢复的正文";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
        }
		#endregion

		private void button1_Click(object sender, System.EventArgs e)
		{
			// OK needs exactly one selected row; zero or several rows show a message and keep the
			// dialog open.
			if(this.listView1.SelectedItems.Count <= 0)
			{
				MessageBox.Show("请选择要操作的正文!");
				return;
			}
			if(this.listView1.SelectedItems.Count > 1)
			{
				MessageBox.Show("只能选择一个正文!");
				return;
			}
			// Subitem 1 holds the base name, so appending ZW.tmp gives the body file that
			// SaveZhenWen wrote next to the .ini.
			fileName = System.Environment.SystemDirectory + @"\zlbtemp\" + this.listView1.SelectedItems[0].SubItems[1].Text + "ZW.tmp";
			this.Close();
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			this.fileName = "";
			this.Close();
		}

		private void Form1_Load(object sender, System.EventArgs e)
		{
			GetAllFiles();
		}
		private void GetAllFiles()
		{
			this.listView1.Items.Clear();
			//获取系统文件夹+zlbtemp文件夹下所有ini文件中保存的标题
			System.IO.DirectoryInfo mydir = new DirectoryInfo(System.Environment.SystemDirectory + @"\zlbtemp");
			if (mydir.Exists)
			{
				System.IO.FileInfo[] FileArr = mydir.GetFiles();
				for (int i = 0; i < FileArr.Length; i++)
				{
					// Only .ini files are listed, matched without regard to case. A .tmp whose
					// .ini is missing, or whose .ini has no title, never appears.
					if (FileArr[i].Extension.ToUpper() == ".INI")
					{
						StringBuilder temp = new StringBuilder(255);
						GetPrivateProfileString("info", "BiaoTi", "", temp, 255, FileArr[i].FullName);
						if(temp.Length != 0)
						{
							ListViewItem li = new ListViewItem(temp.ToString());
							// The base name is the lowered file name with ".ini" removed, so
							// "base.ini" shows as "base".
							li.SubItems.Add(FileArr[i].Name.ToLower().Replace(".ini",""));
							// Inserting at index 0 puts each later file above the earlier ones,
							// reversing the order GetFiles returned them in.
							this.listView1.Items.Insert(0,li);
						}
						
					}
				}
			}


		}

		private void button3_Click(object sender, System.EventArgs e)
		{
			if(this.listView1.SelectedItems.Count <= 0)
			{
				MessageBox.Show("请选择要删除的行!");
				return;
			}
			if(System.Windows.Forms.MessageBox.Show("删除后将不能恢复,确定要删除吗?","确认删除",MessageBoxButtons.YesNo) == DialogResult.No)
				return;
			for(int i = 0;i < this.listView1.SelectedItems.Count;i++)
			{
				// Both files of every selected pair are removed after one confirmation;
				// File.Delete does nothing for a file that is already gone.
				string FileName = System.Environment.SystemDirectory + @"\zlbtemp\" + this.listView1.SelectedItems[i].SubItems[1].Text;
				File.Delete(FileName + ".ini");
				File.Delete(FileName + "ZW.tmp");
			}
	

			// The list is rebuilt from disk so the removed rows disappear.
			this.GetAllFiles();
		}

		private void listView1_DoubleClick(object sender, System.EventArgs e)
		{
			// Double-click takes the first selected row without the one-row check that OK applies.
			if (this.listView1.SelectedItems.Count > 0)
			{
				fileName = System.Environment.SystemDirectory + @"\zlbtemp\" + this.listView1.SelectedItems[0].SubItems[1].Text + "ZW.tmp";
				this.Close();
			}
		}

		/// <summary>
		/// Each click switches the order, descending first and then alternating, whatever column is
		/// clicked. The save-time text runs from year to second, so its text order is also time
		/// order.
		/// </summary>
		private void listView1_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// 更改排序顺序。
			if(this.listView1.Sorting == SortOrder.None)
				this.listView1.Sorting = SortOrder.Descending;
			else if(this.listView1.Sorting == SortOrder.Ascending)
				this.listView1.Sorting = SortOrder.Descending;
			else
				this.listView1.Sorting = SortOrder.Ascending;

			// 创建并赋值给自定义排序执行方法
			this.listView1.ListViewItemSorter = new ListViewItemComparer(e.Column, 
				this.listView1.Sorting);
			// 通过调用 System.Windows.Forms.ListView.Sort 方法达到自动排序效果。
			this.listView1.Sort();

		}
	}
	/// <summary>
	/// Compares two rows by the text of one column with String.Compare. Descending order comes from
	/// swapping the two arguments.
	/// </summary>
	class ListViewItemComparer : IComparer
	{
		private int col=0;
		private bool Ascend=false;

		public ListViewItemComparer()
		{
			// Ascend stays false here, so this constructor sorts column 0 in descending order.
			col = 0;
		}

		public ListViewItemComparer(int column, System.Windows.Forms.SortOrder AscOrDesc)
		{
			col = column;
			if(AscOrDesc == SortOrder.Ascending)
				Ascend = true;
			else
				Ascend = false;
		}

		public int Compare(object x, object y)
		{
			if(Ascend)
				return String.Compare(((System.Windows.Forms.ListViewItem)x).SubItems[col].Text,
					((System.Windows.Forms.ListViewItem)y).SubItems[col].Text);
			else
				return String.Compare(((System.Windows.Forms.ListViewItem)y).SubItems[col].Text,
					((System.Windows.Forms.ListViewItem)x).SubItems[col].Text);
		}
	}
}
