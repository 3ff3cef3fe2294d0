using System.Drawing;
using System.Windows.Forms;

namespace nvdbcon
{
    partial class opendbModForm
    {
        /// <summary>
        ///  Variabile di progettazione necessaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Pulire le risorse in uso.
        /// </summary>
        /// <param name="disposing">ha valore true se le risorse gestite devono essere eliminate, false in caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Codice generato da Progettazione modulo Windows Form

        /// <summary>
        /// Metodo necessario per il supporto della finestra di progettazione. Non modificare
        /// il contenuto del metodo con l'editor di codice.
        /// </summary>
        private void InitializeComponent()
        {
            listMods = new ListBox();
            splitContainer1 = new SplitContainer();
            labelTsetName = new Label();
            label1 = new Label();
            txtFilter = new TextBox();
            button1 = new Button();
            splitContainer2 = new SplitContainer();
            listBoxTaglie = new ListBox();
            txtElencoTaglieDAesportare = new TextBox();
            label3 = new Label();
            btoSeltutte = new Button();
            btoClearSelection = new Button();
            btoSoloTB = new Button();
            ((System.ComponentModel.ISupportInitialize)splitContainer1).BeginInit();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)splitContainer2).BeginInit();
            splitContainer2.Panel1.SuspendLayout();
            splitContainer2.Panel2.SuspendLayout();
            splitContainer2.SuspendLayout();
            SuspendLayout();
            // 
            // listMods
            // 
            listMods.Dock = DockStyle.Fill;
            listMods.FormattingEnabled = true;
            listMods.Location = new Point(0, 0);
            listMods.Name = "listMods";
            listMods.ScrollAlwaysVisible = true;
            listMods.Size = new Size(304, 293);
            listMods.TabIndex = 0;
            // 
            // splitContainer1
            // 
            splitContainer1.Dock = DockStyle.Fill;
            splitContainer1.Location = new Point(0, 0);
            splitContainer1.Name = "splitContainer1";
            splitContainer1.Orientation = Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            splitContainer1.Panel1.Controls.Add(btoSoloTB);
            splitContainer1.Panel1.Controls.Add(btoClearSelection);
            splitContainer1.Panel1.Controls.Add(btoSeltutte);
            splitContainer1.Panel1.Controls.Add(label3);
            splitContainer1.Panel1.Controls.Add(txtElencoTaglieDAesportare);
            splitContainer1.Panel1.Controls.Add(labelTsetName);
            splitContainer1.Panel1.Controls.Add(label1);
            splitContainer1.Panel1.Controls.Add(txtFilter);
            splitContainer1.Panel1.Controls.Add(button1);
            // 
            // splitContainer1.Panel2
            // 
            splitContainer1.Panel2.Controls.Add(splitContainer2);
            splitContainer1.Size = new Size(671, 375);
            splitContainer1.SplitterDistance = 78;
            splitContainer1.TabIndex = 1;
            // 
            // labelTsetName
            // 
            labelTsetName.AutoSize = true;
            labelTsetName.Location = new Point(269, 11);
            labelTsetName.Name = "labelTsetName";
            labelTsetName.Size = new Size(35, 13);
            labelTsetName.TabIndex = 3;
            labelTsetName.Text = "label2";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(176, 11);
            label1.Name = "label1";
            label1.Size = new Size(92, 13);
            label1.TabIndex = 2;
            label1.Text = "Nome Set Taglie: ";
            // 
            // txtFilter
            // 
            txtFilter.Location = new Point(3, 45);
            txtFilter.Name = "txtFilter";
            txtFilter.Size = new Size(170, 20);
            txtFilter.TabIndex = 1;
            // 
            // button1
            // 
            button1.Location = new Point(179, 45);
            button1.Name = "button1";
            button1.Size = new Size(75, 22);
            button1.TabIndex = 0;
            button1.Text = "Apri";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // splitContainer2
            // 
            splitContainer2.Dock = DockStyle.Fill;
            splitContainer2.Location = new Point(0, 0);
            splitContainer2.Name = "splitContainer2";
            // 
            // splitContainer2.Panel1
            // 
            splitContainer2.Panel1.Controls.Add(listMods);
            // 
            // splitContainer2.Panel2
            // 
            splitContainer2.Panel2.Controls.Add(listBoxTaglie);
            splitContainer2.Size = new Size(671, 293);
            splitContainer2.SplitterDistance = 304;
            splitContainer2.TabIndex = 1;
            // 
            // listBoxTaglie
            // 
            listBoxTaglie.Dock = DockStyle.Fill;
            listBoxTaglie.FormattingEnabled = true;
            listBoxTaglie.Location = new Point(0, 0);
            listBoxTaglie.Name = "listBoxTaglie";
            listBoxTaglie.ScrollAlwaysVisible = true;
            listBoxTaglie.SelectionMode = SelectionMode.MultiSimple;
            listBoxTaglie.Size = new Size(363, 293);
            listBoxTaglie.TabIndex = 1;
            // 
            // txtElencoTaglieDAesportare
            // 
            txtElencoTaglieDAesportare.Location = new Point(304, 47);
            txtElencoTaglieDAesportare.Name = "txtElencoTaglieDAesportare";
            txtElencoTaglieDAesportare.Size = new Size(354, 20);
            txtElencoTaglieDAesportare.TabIndex = 4;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(301, 31);
            label3.Name = "label3";
            label3.Size = new Size(357, 13);
            label3.TabIndex = 6;
            label3.Text = "Elenca le  taglie da esportare separate da virgola o selezionale dall' elenco";
            // 
            // btoSeltutte
            // 
            btoSeltutte.Location = new Point(401, 6);
            btoSeltutte.Name = "btoSeltutte";
            btoSeltutte.Size = new Size(75, 22);
            btoSeltutte.TabIndex = 7;
            btoSeltutte.Text = "Sel Tutte";
            btoSeltutte.UseVisualStyleBackColor = true;
            // 
            // btoClearSelection
            // 
            btoClearSelection.Location = new Point(482, 6);
            btoClearSelection.Name = "btoClearSelection";
            btoClearSelection.Size = new Size(75, 22);
            btoClearSelection.TabIndex = 8;
            btoClearSelection.Text = "Canc Sel";
            btoClearSelection.UseVisualStyleBackColor = true;
            // 
            // btoSoloTB
            // 
            btoSoloTB.Location = new Point(563, 6);
            btoSoloTB.Name = "btoSoloTB";
            btoSoloTB.Size = new Size(95, 22);
            btoSoloTB.TabIndex = 9;
            btoSoloTB.Text = "Solo TagliaBase";
            btoSoloTB.UseVisualStyleBackColor = true;
            // 
            // opendbModForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(671, 375);
            Controls.Add(splitContainer1);
            Name = "opendbModForm";
            Text = "opendbModForm";
            Load += opendbModForm_Load;
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel1.PerformLayout();
            splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)splitContainer1).EndInit();
            splitContainer1.ResumeLayout(false);
            splitContainer2.Panel1.ResumeLayout(false);
            splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)splitContainer2).EndInit();
            splitContainer2.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        public ListBox listMods;
        private SplitContainer splitContainer1;
        public TextBox txtFilter;
        public Button button1;
        public Label labelTsetName;
        private Label label1;
        private SplitContainer splitContainer2;
        public ListBox listBoxTaglie;
        public Label label3;
        public TextBox txtElencoTaglieDAesportare;
        public Button btoClearSelection;
        public Button btoSeltutte;
        public Button btoSoloTB;
    }
}
