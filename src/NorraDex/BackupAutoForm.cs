/*
 * Shows a fixed dialog with no control box while BackupLogic.PerformBackup runs, then reports the
 * result and closes itself; Program opens it when the first argument is auto-backup. The Load
 * handler runs the backup off the UI thread and awaits it, so the window keeps painting. Closing
 * the form ends Application.Run.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading.Tasks; 

namespace NorraDex
{
    public class BackupAutoForm : Form
    {
        private IContainer components;
        private Label lblStatus;
        private ProgressBar progressBar1;
        private PictureBox imgPromocion;
        private Label label1;

        public BackupAutoForm()
        {
            InitializeComponent();
            this.StartPosition = FormStartPosition.CenterScreen; 
        }

        /// <summary>
        /// The EventHandler signature forces async void here; after each await the code resumes on
        /// the UI thread, which is why it can then set lblStatus and progressBar1.
        /// </summary>
        private async void BackupAutoForm_Load(object sender, EventArgs e)
        {
            // Inicializa el estado visual del proceso
            lblStatus.Text = "Iniciando copia de seguridad...";
            progressBar1.Style = ProgressBarStyle.Marquee; 
            
            // LÓGICA SILENCIOSA: Llama a la lógica principal del backup
            bool backupSuccess = await Task.Run(() => BackupLogic.PerformBackup());

            // Mensaje de estado final
            if (backupSuccess)
            {
                lblStatus.Text = "Copia de seguridad completada con éxito. Cerrando...";
                // Value is not shown in Marquee style, so the bar switches back to Blocks first;
                // 100 is the default Maximum, which gives a full bar.
                progressBar1.Style = ProgressBarStyle.Blocks;
                progressBar1.Value = 100;
                await Task.Delay(1000); // Espera 1 segundo para que el usuario lea el éxito
            }
            else
            {
                // Si falla, deja la alerta visual 
                lblStatus.Text = "⚠️ ERROR: No se pudo completar la copia. Verifique permisos o la base de datos original. Cerrando...";
                progressBar1.Style = ProgressBarStyle.Blocks;
                progressBar1.Value = 100;
                await Task.Delay(3000); // Espera 3 segundos para que el usuario vea el error
            }
            
            // Cierra la ventana cuando el proceso termina
            this.Close();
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
            this.lblStatus = new Label();
            this.progressBar1 = new ProgressBar();
            this.imgPromocion = new PictureBox();
            this.label1 = new Label();
            ((ISupportInitialize)this.imgPromocion).BeginInit();
            this.SuspendLayout();
            // 
            // lblStatus
            // 
            this.lblStatus.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.lblStatus.Location = new Point(84, 25);
            this.lblStatus.Margin = new Padding(4, 0, 4, 0);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(467, 27);
            this.lblStatus.TabIndex = 0;
            this.lblStatus.Text = "Esperando inicio...";
            this.lblStatus.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new Point(13, 69);
            this.progressBar1.Margin = new Padding(4, 3, 4, 3);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(537, 29);
            this.progressBar1.TabIndex = 1;
            // 
            // imgPromocion
            // 
            this.imgPromocion.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.imgPromocion.Cursor = Cursors.Hand;
            this.imgPromocion.Image = NorraDex.Properties.Resources.icons8_cloud_storage_100;
            this.imgPromocion.Location = new Point(14, 12);
            this.imgPromocion.Name = "imgPromocion";
            this.imgPromocion.Size = new Size(63, 51);
            this.imgPromocion.SizeMode = PictureBoxSizeMode.Zoom;
            this.imgPromocion.TabIndex = 6;
            this.imgPromocion.TabStop = false;
            // 
            // label1
            // 
            this.label1.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.label1.ForeColor = Color.FromArgb(38, 115, 186);
            this.label1.Location = new Point(48, 110);
            this.label1.Margin = new Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(467, 27);
            this.label1.TabIndex = 7;
            this.label1.Text = "No cierre esta ventana hasta finalizar el proceso";
            this.label1.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // BackupAutoForm
            // 
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(565, 155);
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.imgPromocion);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.lblStatus);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(4, 3, 4, 3);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BackupAutoForm";
            this.Text = "Copia de Seguridad Automática";
            this.Load += new EventHandler(this.BackupAutoForm_Load);
            ((ISupportInitialize)this.imgPromocion).EndInit();
            this.ResumeLayout(false);
        }
    }
}
