/*
 * Lets the user pick a .bak backup, checks it against the running version and replaces the live
 * database file with it. The browse handler reads the version text from a .ver file with the same
 * base name next to the backup and compares it with the current version. On a match it stores the
 * path in _selectedBackupPath, describes the backup's timestamp taken from its file name, and
 * enables the restore button. The restore handler needs that stored path and a Yes confirmation.
 * It then overwrites the database path with the backup, starts the main executable if it is
 * present, and exits the application.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using NorraDex.Properties;

namespace NorraDex
{
    // FORMULARIO INDEPENDIENTE DE RESTAURACIÓN
    public class RestauracionForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Holds the chosen backup only after it passed the version check; it is emptied again on a
        /// mismatch, and the restore handler refuses to run while it is empty.
        /// </summary>
        private string _selectedBackupPath = string.Empty;
        
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblWarning;
        private System.Windows.Forms.Button btnBuscar;
        private System.Windows.Forms.TextBox txtSelectedFile;
        private System.Windows.Forms.Button btnRestaurar;
        private System.Windows.Forms.Label lblFileLabel;
        private System.Windows.Forms.PictureBox imgPromocion;

        // Constructor
        public RestauracionForm()
        {
            InitializeComponent();
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            // Restore stays unavailable until a browse passes the version check.
            btnRestaurar.Enabled = false; 
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and places the controls, and wires the two button Click events to the handlers
        /// below.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblWarning = new System.Windows.Forms.Label();
            this.btnBuscar = new System.Windows.Forms.Button();
            this.txtSelectedFile = new System.Windows.Forms.TextBox();
            this.btnRestaurar = new System.Windows.Forms.Button();
            this.lblFileLabel = new System.Windows.Forms.Label();
            this.imgPromocion = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.imgPromocion)).BeginInit();
            this.SuspendLayout();
            // 
            // lblWarning
            // 
            this.lblWarning.BackColor = System.Drawing.Color.FromArgb(255, 192, 192);
            this.lblWarning.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWarning.ForeColor = System.Drawing.Color.Maroon;
            this.lblWarning.Location = new System.Drawing.Point(36, 119);
            this.lblWarning.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblWarning.Name = "lblWarning";
            this.lblWarning.Padding = new System.Windows.Forms.Padding(6);
            this.lblWarning.Size = new System.Drawing.Size(653, 78);
            this.lblWarning.TabIndex = 0;
            this.lblWarning.Text = "ADVERTENCIA CRÍTICA: La restauración es irreversible " +
    "y eliminará todos los datos generados DESPUÉS de la fecha del backup seleccionad" +
    "o. Asegúrese de que IxravelPos esté CERRADO antes de continuar.";
            this.lblWarning.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnBuscar
            // 
            this.btnBuscar.BackColor = System.Drawing.Color.White;
            this.btnBuscar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnBuscar.Font = new System.Drawing.Font("Nirmala UI", 12F, System.Drawing.FontStyle.Bold);
            this.btnBuscar.ForeColor = System.Drawing.Color.Green;
            this.btnBuscar.Image = Resources.icons8_time_machine_25;
            this.btnBuscar.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnBuscar.Location = new System.Drawing.Point(31, 288);
            this.btnBuscar.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btnBuscar.Name = "btnBuscar";
            this.btnBuscar.Size = new System.Drawing.Size(306, 52);
            this.btnBuscar.TabIndex = 1;
            this.btnBuscar.Text = "1. Buscar Archivo de Backup (.bak)";
            this.btnBuscar.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.btnBuscar.UseVisualStyleBackColor = false;
            this.btnBuscar.Click += new System.EventHandler(this.btnBuscar_Click);
            // 
            // txtSelectedFile
            // 
            this.txtSelectedFile.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.txtSelectedFile.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSelectedFile.Location = new System.Drawing.Point(35, 230);
            this.txtSelectedFile.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.txtSelectedFile.Name = "txtSelectedFile";
            this.txtSelectedFile.ReadOnly = true;
            this.txtSelectedFile.Size = new System.Drawing.Size(653, 25);
            this.txtSelectedFile.TabIndex = 2;
            this.txtSelectedFile.Text = "Ningún archivo seleccionado";
            // 
            // btnRestaurar
            // 
            this.btnRestaurar.BackColor = System.Drawing.Color.White;
            this.btnRestaurar.Enabled = false;
            this.btnRestaurar.Font = new System.Drawing.Font("Nirmala UI", 12F, System.Drawing.FontStyle.Bold);
            this.btnRestaurar.ForeColor = System.Drawing.Color.FromArgb(0, 0, 192);
            this.btnRestaurar.Image = Resources.icons8_database_restore_251;
            this.btnRestaurar.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnRestaurar.Location = new System.Drawing.Point(493, 288);
            this.btnRestaurar.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btnRestaurar.Name = "btnRestaurar";
            this.btnRestaurar.Size = new System.Drawing.Size(195, 52);
            this.btnRestaurar.TabIndex = 3;
            this.btnRestaurar.Text = "2. Restaurar Backup";
            this.btnRestaurar.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.btnRestaurar.UseVisualStyleBackColor = false;
            this.btnRestaurar.Click += new System.EventHandler(this.btnRestaurar_Click);
            // 
            // lblFileLabel
            // 
            this.lblFileLabel.AutoSize = true;
            this.lblFileLabel.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFileLabel.Location = new System.Drawing.Point(36, 207);
            this.lblFileLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblFileLabel.Name = "lblFileLabel";
            this.lblFileLabel.Size = new System.Drawing.Size(143, 17);
            this.lblFileLabel.TabIndex = 4;
            this.lblFileLabel.Text = "Archivo Seleccionado:";
            // 
            // imgPromocion
            // 
            this.imgPromocion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.imgPromocion.Cursor = System.Windows.Forms.Cursors.Hand;
            this.imgPromocion.Image = Resources.icons8_disk_settings_100;
            this.imgPromocion.Location = new System.Drawing.Point(303, 7);
            this.imgPromocion.Name = "imgPromocion";
            this.imgPromocion.Size = new System.Drawing.Size(100, 100);
            this.imgPromocion.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.imgPromocion.TabIndex = 6;
            this.imgPromocion.TabStop = false;

            // 
            // RestauracionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(723, 381);
            this.Controls.Add(this.imgPromocion);
            this.Controls.Add(this.lblFileLabel);
            this.Controls.Add(this.btnRestaurar);
            this.Controls.Add(this.txtSelectedFile);
            this.Controls.Add(this.btnBuscar);
            this.Controls.Add(this.lblWarning);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RestauracionForm";
            this.Text = "Herramienta de Restauración de Base de Datos";
            ((System.ComponentModel.ISupportInitialize)(this.imgPromocion)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
      
        private void btnBuscar_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = "Archivos de Backup IxravelPos (*.bak)|*.bak";
                openFileDialog.Title = "Seleccione el archivo de backup para restaurar";

                // The start folder is only set when the configured backup directory exists, so the
                // dialog opens in its default location otherwise.
                string initialPath = BackupLogic.GetBackupDirectory();
                if (Directory.Exists(initialPath))
                {
                    openFileDialog.InitialDirectory = initialPath;
                }

                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    _selectedBackupPath = openFileDialog.FileName;
                    string fileNameNoExt = Path.GetFileNameWithoutExtension(_selectedBackupPath);
                    string backupDir = Path.GetDirectoryName(_selectedBackupPath);

                    // 1. OBTENER VERSIÓN ACTUAL
                    string currentVersion = BackupLogic.GetCurrentAppVersion();

                    // 2. LEER VERSIÓN DEL BACKUP SELECCIONADO (PURA, SIN ENCRIPTAR)
                    string verFilePath = Path.Combine(backupDir, fileNameNoExt + ".ver");
                    // A missing or unreadable .ver file leaves this placeholder, so the comparison
                    // below fails unless the current version reads exactly the same.
                    string backupVersion = "DESCONOCIDA";

                    if (File.Exists(verFilePath))
                    {
                        try
                        {
                            backupVersion = File.ReadAllText(verFilePath).Trim();
                        }
                        catch { /* si falla la lectura, se mantiene DESCONOCIDA */ }
                    }

                    // 3. CONTROL DE VERSIÓN CRÍTICO (¡BLOQUEO!)
                    if (backupVersion != currentVersion)
                    {
                        // The text box doubles as the status display, and the restore confirmation
                        // later quotes this text.
                        txtSelectedFile.Text = $"❌ INCOMPATIBLE. Sistema: v{currentVersion}. Backup: v{backupVersion}.";

                        MessageBox.Show(
                            $"Error Crítico de Versión. El archivo de backup es de la versión {backupVersion}, " +
                            $"mientras que su sistema actual es la versión {currentVersion}.\n\n" +
                            "Restaurar un archivo incompatible puede CORROMPER su base de datos. La operación fue **BLOQUEADA**.",
                            "ERROR: Incompatibilidad de Versión",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);

                        btnRestaurar.Enabled = false;
                        // Clearing the path as well as disabling the button keeps the restore
                        // handler blocked even if the button were triggered some other way.
                        _selectedBackupPath = string.Empty;
                        return;
                    }

                    // 4. INTERPRETACIÓN DEL TIEMPO
                    string infoTexto = "Fecha Desconocida";
                    // Stays at MinValue, and the text above stays "Fecha Desconocida", whenever
                    // the name cannot be parsed.
                    DateTime backupFecha = DateTime.MinValue;

                    // Expects an 11-character prefix, then yyyyMMdd, one separator character and
                    // HHmmss: 11 + 8 + 1 + 6 = 26 characters. The length check keeps the Substring
                    // calls below in range, and the catch covers any remaining failure.
                    if (fileNameNoExt.Length >= 26 && fileNameNoExt.StartsWith("IxravelPos_"))
                    {
                        try
                        {
                            string fechaYHora = fileNameNoExt.Substring(11);
                            string fechaStr = fechaYHora.Substring(0, 8);
                            // Index 9 skips the 8 date digits plus the separator, so the
                            // separator's actual character is never checked.
                            string horaStr = fechaYHora.Substring(9, 6);

                            // Rebuilds the digits as "yyyy-MM-dd" and "HH:mm:ss" so that TryParse
                            // can read them. Non-numeric digits make TryParse fail rather than
                            // throw.
                            string fechaApertura = $"{fechaStr.Substring(0, 4)}-{fechaStr.Substring(4, 2)}-{fechaStr.Substring(6, 2)}";
                            string horaApertura = $"{horaStr.Substring(0, 2)}:{horaStr.Substring(2, 2)}:{horaStr.Substring(4, 2)}";

                            if (DateTime.TryParse($"{fechaApertura} {horaApertura}", out backupFecha))
                            {
                                // Weekday and month names are rendered in Spanish to match the
                                // rest of the interface. The time uses a fixed 24-hour pattern.
                                CultureInfo esCulture = new CultureInfo("es-ES");

                                string diaSemana = backupFecha.ToString("dddd", esCulture);
                                string mes = backupFecha.ToString("MMMM", esCulture);

                                infoTexto = $"el día {diaSemana}, {backupFecha.Day} de {mes} de {backupFecha.Year} a las {backupFecha.ToString("HH:mm:ss")}";
                            }
                        }
                        catch { /* Se mantiene la fecha por defecto si el nombre es inválido */ }
                    }

                    // ÉXITO
                    txtSelectedFile.Text = $"✅ Versión OK (v{currentVersion}). Restaurarás el backup {infoTexto}.";
                    btnRestaurar.Enabled = true;
                }
                else
                {
                    // A cancelled dialog disables restore and resets the status text.
                    txtSelectedFile.Text = "Ningún archivo seleccionado";
                    btnRestaurar.Enabled = false;
                }
            }
        }
      
        // LÓGICA DE RESTAURACIÓN
        private void btnRestaurar_Click(object sender, EventArgs e)
        {
            // Repeats the guard from the browse step, because the button's enabled state alone is
            // not relied on.
            if (string.IsNullOrEmpty(_selectedBackupPath))
            {
                MessageBox.Show("Debe seleccionar un archivo de backup válido y compatible.",
                                "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            DialogResult result = MessageBox.Show(
                $"ADVERTENCIA CRÍTICA: La base de datos actual será reemplazada por el archivo:\n\n{txtSelectedFile.Text}\n\n" +
                "¿Está absolutamente seguro de continuar?",
                "CONFIRMAR RESTAURACIÓN FINAL",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning);

            if (result == DialogResult.Yes)
            {
                try
                {
                    // The third argument to File.Copy below allows overwriting the existing
                    // database file.
                    string originalDbPath = BackupLogic.GetOriginalDatabasePath();

                    // Realizar la operación de copia forzosa (sobrescribe la DB actual).
                    File.Copy(_selectedBackupPath, originalDbPath, true);

                    MessageBox.Show("Restauración completada con éxito. El sistema IxravelPos se reiniciará para cargar los datos restaurados.",
                                    "Restauración Exitosa", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    // INICIAR XYLONPOS: Intentar ejecutar el punto de entrada.
                    string exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ixravel_Pos.exe");

                    if (File.Exists(exePath))
                    {
                        // The executable is started before Application.Exit. If it is absent, the
                        // tool only exits. If starting it throws, the general catch reports an
                        // error even though the copy has already been done.
                        Process.Start(exePath);
                    }

                    Application.Exit();
                }
                catch (IOException ioEx)
                {
                    // Any IOException lands here, including a database file locked by another
                    // process. Other exception types, such as UnauthorizedAccessException, reach
                    // the general handler instead.
                    MessageBox.Show($"ERROR DE BLOQUEO: El archivo de la base de datos está en uso. Cierre la aplicación IxravelPos completamente y vuelva a ejecutar la herramienta de restauración.\n\nDetalle: {ioEx.Message}",
                                    "Error Crítico", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ocurrió un error inesperado durante la restauración: " + ex.Message,
                                    "Error General", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
