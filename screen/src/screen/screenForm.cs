/*
 * Shows a bitmap in a borderless, top-most window by stretching it into a floating-point
 * rectangle. zoom, moveLR and moveUD change that rectangle and then ask pbMain to repaint.
 * pbMain's Paint handler reads the same rectangle and image fields, so nothing is drawn until
 * Image is set and Desk has a non-zero size.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace screen
{
    /// <summary>
    /// Borderless, top-most window that pbMain fills with the background colour. pbMain draws Image
    /// into Desk, the area that zoom and the move methods change and redraw.
    /// </summary>
    public class screenForm : Form
    {
        private Color _BackgroundColor;
        private RectangleF _desk;
        private double _scala;
        private double _angolovisual;
        private Bitmap _image;

        public System.Windows.Forms.PictureBox pbMain;
        private System.ComponentModel.IContainer components = null;

        private bool ctrlkeydown;
        public screenForm()
        {
            InitializeComponent();
            _BackgroundColor = BackgroundColor;
            _desk = RectangleF.Empty;
            _scala = 1.0;
            _angolovisual = 0.0;
            _image = null;

        }
        public screenForm(Color BackgroundColor, RectangleF desk, double scala, double angolovisual, Bitmap image)
        {
            InitializeComponent();
            _BackgroundColor = BackgroundColor;
            _desk = desk;
            _scala = scala;
            _angolovisual = angolovisual;
            _image = image;
            // The chosen colour replaces the designer's ControlDarkDark on both the form and
            // pbMain, which docks over the whole form.
            BackColor = pbMain.BackColor = _BackgroundColor;
        }
        public Color BackgroundColor { get => _BackgroundColor; set => _BackgroundColor = value; }
        public RectangleF Desk { get => _desk; set => _desk = value; }
        public double Scala { get => _scala; set => _scala = value; }
        public double Angolovisual { get => _angolovisual; set => _angolovisual = value; }
        public Bitmap Image { get => _image; set => _image = value; }

        /// <summary>
        /// Gives the centre measured from the rectangle's own corner, ignoring its location; a 200
        /// by 100 desk gives (100, 50).
        /// </summary>
        private PointF centroimg()
        {
            return new PointF(_desk.Width / 2, _desk.Height / 2);
        }
        public void zoom(int v)
        {
            PointF vecchiopuntomin = new PointF(_desk.Location.X, _desk.Location.Y);
            SizeF vecchiasize = new SizeF(_desk.Width, _desk.Height);
            float newzoom = v;
            // v is the percentage of the current size to remove, so calls compound. With width 200
            // and v = 10 the new width is 200 - 2 * 10 = 180, and a negative v enlarges instead.
            _desk = new RectangleF(
                _desk.Location.X,
                _desk.Location.Y,
                (_desk.Width - (_desk.Width / 100 * newzoom)),
                (_desk.Height - (_desk.Height / 100 * newzoom))
                );
            // Shifting by half the lost size keeps the centre fixed: (200 - 180) / 2 = 10 moves X
            // right by 10.
            _desk.Location = new PointF(vecchiopuntomin.X + ((vecchiasize.Width - _desk.Width) / 2), vecchiopuntomin.Y + ((vecchiasize.Height - _desk.Height) / 2));
            // Paint reads _desk only when it runs, so without an invalidate the change stays
            // invisible.
            pbMain.Invalidate();

        }
        public void moveLR(int v)
        {
            _desk.X = _desk.X + v;
            pbMain.Invalidate();
        }
        public void moveUD(int v)
        {
            // GDI+ Y grows downward, so a positive v moves the image down.
            _desk.Y = _desk.Y + v;
            pbMain.Invalidate();
        }
        private void screenForm_DoubleClick(object sender, EventArgs e)
        {
        }

        private void screenForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            ctrlkeydown = true;
        }

        private void screenForm_MouseMove(object sender, MouseEventArgs e)
        {
            // Activating on mouse movement gives the window focus without a click.
            Activate();
        }

        private void pbMain_MouseMove(object sender, MouseEventArgs e)
        {

        }

        private void pbMain_MouseDown(object sender, MouseEventArgs e)
        {

        }

        private void pbMain_Paint(object sender, PaintEventArgs e)
        {
            if (_image != null)
                e.Graphics.DrawImage(_image, _desk);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.pbMain = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbMain)).BeginInit();
            this.SuspendLayout();

            // 
            // pbMain
            // 
            this.pbMain.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.pbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pbMain.Location = new System.Drawing.Point(0, 0);
            this.pbMain.Name = "pbMain";
            this.pbMain.Size = new System.Drawing.Size(660, 305);
            this.pbMain.TabIndex = 0;
            this.pbMain.TabStop = false;
            this.pbMain.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbMain_MouseDown);
            this.pbMain.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pbMain_MouseMove);
            this.pbMain.Paint += new System.Windows.Forms.PaintEventHandler(this.pbMain_Paint);
            
            // screenForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(660, 305);
            this.ControlBox = false;
            this.Controls.Add(this.pbMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.Name = "screenForm";
            this.Text = "screenForm";
            this.TopMost = true;
            this.DoubleClick += new System.EventHandler(screenForm_DoubleClick);

            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(screenForm_KeyPress);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(screenForm_MouseMove);

            ((System.ComponentModel.ISupportInitialize)(this.pbMain)).EndInit();
            ResumeLayout(false);
        }
    }

}
