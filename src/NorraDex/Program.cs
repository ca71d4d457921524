using System;
using System.Windows.Forms;

namespace NorraDex
{
    /// <summary>
    /// Only args[0] is read, compared case-insensitively to "auto-backup". Any other argument, or
    /// none, goes through the key check.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Verificamos si el comando en la línea de comandos es "auto-backup"
            if (args.Length > 0 && args[0].ToLower() == "auto-backup")
            {
                // Destino: Tarea Programada (Fire and Forget)
                Application.Run(new BackupAutoForm());
            }
            else
            {
                // Destino: Ejecución Manual (Interfaz Gráfica)
                if (new KeyVerificationForm().ShowDialog() == DialogResult.OK)
                {
                    // This is reached only when the key dialog returns OK. Closing the dialog any
                    // other way ends Main with no window.
                    Application.Run(new RestauracionForm());
                }
            }
        }
    }
}
