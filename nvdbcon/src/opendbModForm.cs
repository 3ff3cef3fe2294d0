/*
 * Builds a window with a filter box, an open button, a mod list and a multi-select size list,
 * clearing the size-set label at construction.
 */
using System;
using System.Windows.Forms;

namespace nvdbcon
{
    public partial class opendbModForm : Form
    {
        public opendbModForm()
        {
            InitializeComponent();
            // Clears the designer placeholder "label2" so no set name shows until one is assigned.
            this.labelTsetName.Text = "";
        }

        private void opendbModForm_Load(object sender, EventArgs e)
        {

        }

        private void button1_Click(object sender, EventArgs e)
        {
        }
    }
}
