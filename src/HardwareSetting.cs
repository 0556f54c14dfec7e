/*
 * Loads the saved devices from DatabaseHandler into a three-column grid (name, port, baud). A
 * right-click menu deletes a row from both the database and the grid. Save writes each complete
 * row back and then closes the form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;

namespace SystemTrayApp
{
    public partial class HardwareSetting : Form
    {
        private List<Hardware> hdList;
        /// <summary>
        /// Row under the last right-click, or -1 when the click hit the header or empty area; in
        /// that case Delete does nothing.
        /// </summary>
        private int currentMouseOverRow = -1;
        public HardwareSetting()
        {
            InitializeComponent();
            InitDataTable();
            hardwareList.MouseClick += hardwareList_MouseClick;
        }

        /// <summary>
        /// CreateCells builds cells in the grid's column order, so indexes 0, 1 and 2 match
        /// hd_name, hd_comport and hd_baud from the first result table.
        /// </summary>
        public void InitDataTable()
        {
            DatabaseHandler sqlite = new DatabaseHandler();			
            
			DataSet ds = sqlite.SelectHardware();
            System.Console.WriteLine(ds.Tables[0].Rows.Count);
            foreach(DataRow dr in ds.Tables[0].Rows) {
                DataGridViewRow dgvr = new DataGridViewRow();
                dgvr.CreateCells(this.hardwareList);
                dgvr.Cells[0].Value = dr["hd_name"];
                dgvr.Cells[1].Value = dr["hd_comport"];
                dgvr.Cells[2].Value = dr["hd_baud"];
                this.hardwareList.Rows.Add(dgvr);
                dgvr = null;
            }
        }

        private void hardwareList_MouseClick(object sender, MouseEventArgs e) 
        {
            if (e.Button == MouseButtons.Right)
            {
                ContextMenu m = new ContextMenu();
                m.MenuItems.Add(
                    new MenuItem("제거", 
                    new System.EventHandler(Delete_Clicked))
                );
                  // Captured before the menu opens, because Delete_Clicked runs later and has no
                  // mouse position of its own.
                  currentMouseOverRow = hardwareList.HitTest(e.X, e.Y).RowIndex;
                  m.Show(hardwareList, new System.Drawing.Point(e.X, e.Y));
            }
        }

        /// <summary>
        /// Removes the database row first, then the grid row. Any exception, such as a null COM
        /// cell, is shown to the user, and the steps after it are skipped.
        /// </summary>
        private void Delete_Clicked(object sender, System.EventArgs e) 
        {
           if (currentMouseOverRow != -1)
           {
               try
                {
                    string com = hardwareList.Rows[currentMouseOverRow].Cells[1].Value.ToString();
                    
                    DatabaseHandler sqlite = new DatabaseHandler();			
                    sqlite.RemoveHardware(com);
                    // Closes the open port under that name but leaves it in Hardware's registry,
                    // so a later OpenPort on that name still reuses the old instance's port.
                    Hardware.ClosePort(com);
                    hardwareList.Rows.RemoveAt(currentMouseOverRow);
                }
                catch(Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
           }
        }
		private void btn_save_Click(object sender, EventArgs e)
        {
            // Includes the grid's empty new-row line; its null cells make the check below skip it.
            foreach(DataGridViewRow r in hardwareList.Rows)
			{
				string hd_name = "";
				string com = "";
				int baud = 0;
				if(r.Cells[0].Value != null) {
					hd_name = r.Cells[0].Value.ToString();
				}
				if(r.Cells[1].Value != null) {
					com = r.Cells[1].Value.ToString();
				}
				if(r.Cells[2].Value != null) {
					// Non-numeric baud text leaves baud at 0, so the row is skipped like an empty one.
					int.TryParse(r.Cells[2].Value.ToString(), out baud);
				}
				if(!string.IsNullOrEmpty(hd_name) && !string.IsNullOrEmpty(com) && baud != 0) {
					DatabaseHandler sqlite=new DatabaseHandler();
					// The grid row index is passed along with each row's values.
					sqlite.AddHardware(r.Index, hd_name, com, baud);
				}
			}
            // Closes even when some rows were skipped, with no message about them.
            this.Close();
        }
    }
}
