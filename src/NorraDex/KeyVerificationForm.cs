/*
 * Asks for a key before the manual restore screen and accepts it only when a hash of it matches a
 * stored value. The click handler trims the text, turns it into an uppercase hex MD5 string, runs
 * that string through PBKDF2-SHA256 with the fixed salt and iteration count, and compares the hex
 * result with CLAVE_MANAGER_HASH. A match ends the dialog with DialogResult.OK, which Program
 * checks after ShowDialog before it runs RestauracionForm.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace NorraDex
{
    public class KeyVerificationForm : Form
    {
        // PBKDF2-SHA256 del hash MD5 de la clave, con sal propia: el programa no guarda el MD5 y
        // cada intento fuera de línea cuesta todas las iteraciones.
        private const string CLAVE_MANAGER_SALT = "B3A49006DD724FDD9A5A98F43FF1A513";
        /// <summary>
        /// The salt, the iteration count, SHA256 and the 32-byte output length all feed the stored
        /// hash, so changing any of them means recomputing CLAVE_MANAGER_HASH.
        /// </summary>
        private const int CLAVE_MANAGER_ITERACIONES = 600000;
        private const string CLAVE_MANAGER_HASH = "B1563F7C8D58BDACAC4CF79CCB09415030631E921ECAFC35151C65BCDD5D4201";

        private IContainer components;
        private Label lblTitle;
        private TextBox txtClaveManager;
        private Button btnVerificar;
        private PictureBox imgPromocion;

        public KeyVerificationForm()
        {
            InitializeComponent();
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Each of the 16 digest bytes becomes two uppercase hex digits through X2, and this
        /// 32-character string is the PBKDF2 password.
        /// </summary>
        private string CreateMD5(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// BitConverter.ToString joins uppercase pairs with dashes; removing them leaves 64
        /// characters in the stored hash's form, because == compares case-sensitively.
        /// </summary>
        private string CreatePbkdf2(string input)
        {
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(input, Encoding.UTF8.GetBytes(CLAVE_MANAGER_SALT), CLAVE_MANAGER_ITERACIONES, HashAlgorithmName.SHA256))
            {
                return BitConverter.ToString(pbkdf2.GetBytes(32)).Replace("-", "");
            }
        }

        private void btnVerificar_Click(object sender, EventArgs e)
        {
            string claveIngresada = txtClaveManager.Text.Trim();
            // All iterations run synchronously on the UI thread, so the window does not respond
            // until this finishes.
            string hashIngresado = CreatePbkdf2(CreateMD5(claveIngresada));

            if (hashIngresado == CLAVE_MANAGER_HASH)
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {
                MessageBox.Show("Clave Manager incorrecta. Acceso denegado.", "Seguridad", MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtClaveManager.Clear();
                txtClaveManager.Focus();
            }
        }

        private void KeyVerificationForm_Load(object sender, EventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblTitle = new Label();
            this.txtClaveManager = new TextBox();
            this.btnVerificar = new Button();
            this.imgPromocion = new PictureBox();
            ((ISupportInitialize)this.imgPromocion).BeginInit();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new Font("Segoe UI", 14.25F, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
            this.lblTitle.Location = new Point(62, 114);
            this.lblTitle.Margin = new Padding(4, 0, 4, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(315, 25);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "Ingrese la Clave Manager (Acceso)";
            // 
            // txtClaveManager
            // 
            this.txtClaveManager.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.txtClaveManager.Location = new Point(51, 155);
            this.txtClaveManager.Margin = new Padding(4, 3, 4, 3);
            this.txtClaveManager.Name = "txtClaveManager";
            this.txtClaveManager.Size = new Size(336, 29);
            this.txtClaveManager.TabIndex = 1;
            this.txtClaveManager.UseSystemPasswordChar = true;
            // 
            // btnVerificar
            // 
            this.btnVerificar.BackColor = Color.FromArgb(38, 115, 186);
            this.btnVerificar.Font = new Font("Segoe UI", 12F, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
            this.btnVerificar.ForeColor = Color.White;
            this.btnVerificar.Location = new Point(51, 201);
            this.btnVerificar.Margin = new Padding(4, 3, 4, 3);
            this.btnVerificar.Name = "btnVerificar";
            this.btnVerificar.Size = new Size(337, 46);
            this.btnVerificar.TabIndex = 2;
            this.btnVerificar.Text = "Verificar Clave";
            this.btnVerificar.UseVisualStyleBackColor = false;
            this.btnVerificar.Click += new EventHandler(this.btnVerificar_Click);
            // 
            // imgPromocion
            // 
            this.imgPromocion.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.imgPromocion.Cursor = Cursors.Hand;
            this.imgPromocion.Image = NorraDex.Properties.Resources.icons8_computer_support_100;
            this.imgPromocion.Location = new Point(169, 1);
            this.imgPromocion.Name = "imgPromocion";
            this.imgPromocion.Size = new Size(100, 100);
            this.imgPromocion.SizeMode = PictureBoxSizeMode.AutoSize;
            this.imgPromocion.TabIndex = 5;
            this.imgPromocion.TabStop = false;
            // 
            // KeyVerificationForm
            // 
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(436, 280);
            this.Controls.Add(this.imgPromocion);
            this.Controls.Add(this.btnVerificar);
            this.Controls.Add(this.txtClaveManager);
            this.Controls.Add(this.lblTitle);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(4, 3, 4, 3);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "KeyVerificationForm";
            this.Text = "Seguridad del Sistema";
            this.Load += new EventHandler(this.KeyVerificationForm_Load);
            ((ISupportInitialize)this.imgPromocion).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
