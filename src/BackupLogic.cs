using System;
using System.IO;
using System.Diagnostics;
using System.Linq;

/// <summary>
/// Static helpers that copy the database to a timestamped .bak with a matching .ver version file.
/// Old copies are removed only after a run succeeds.
/// </summary>
public static class BackupLogic
{
    // === CONFIGURACIÓN DE LA POLÍTICA DE BORRADO ===
    private const int DIAS_DE_RETENCION = 7; // Retener backups por la última semana

    /// <summary>
    /// Obtiene la versión del ejecutable (FileVersion).
    /// </summary>
    public static string GetCurrentAppVersion()
    {
        try
        {
            // FileVersion can be null, and any exception also yields "0.0.0", so the .ver file
            // always receives some text.
            return FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion ?? "0.0.0";
        }
        catch
        {
            return "0.0.0"; // En caso de error, devolvemos cero
        }
    }

    /// <summary>
    /// Obtiene la ruta absoluta al archivo IxravelPos.ixravel original (DB).
    /// </summary>
    public static string GetOriginalDatabasePath()
    {
        // CommonApplicationData is machine-wide, so every account that runs the backup resolves
        // the same database path.
        string commonAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        
        // Ruta: C:\ProgramData\ElbeVan\IxravelPos\IxravelPos.ixravel
        return Path.Combine(commonAppDataPath, "ElbeVan", "IxravelPos", "IxravelPos.ixravel");
    }
    
    /// <summary>
    /// Obtiene la ruta al directorio de backups, creándolo si no existe.
    /// </summary>
    public static string GetBackupDirectory()
    {
        // Backups are kept beside the executable, not beside the database. Writing there may need
        // rights the running account lacks.
        string baseDir = AppDomain.CurrentDomain.BaseDirectory;
        string backupDir = Path.Combine(baseDir, "Backups");

        // A failed create is swallowed and the path is still returned. The first write into it
        // then throws, and PerformBackup turns that into false.
        try
        {
            if (!Directory.Exists(backupDir))
            {
                Directory.CreateDirectory(backupDir);
            }
        }
        catch
        {
            // Manejo de error de permisos
        }
        return backupDir;
    }

    /// <summary>
    /// POLÍTICA DE BORRADO: Elimina backups (BAK/VER) antiguos que no cumplen con la retención.
    /// </summary>
    private static void CleanOldBackups(int daysToKeep)
    {
        string backupDir = GetBackupDirectory();
        // With 7 days, a run at 10:00 deletes files created more than 7×24 hours before that
        // moment.
        DateTime cutoffDate = DateTime.Now.AddDays(-daysToKeep); // Fecha límite: Última semana
        
        try 
        {
            // Obtenemos TODOS los archivos, luego filtramos
            var allFiles = Directory.GetFiles(backupDir, "IxravelPos_*.*"); 
            
            // Filtramos los archivos que son BAK o VER
            var backupFiles = allFiles.Where(f => f.EndsWith(".bak") || f.EndsWith(".ver")).ToArray();
            
            foreach (string filePath in backupFiles)
            {
                // Obtenemos la fecha de creación
                DateTime fileDate = File.GetCreationTime(filePath);
                
                // Si la fecha de creación es anterior a la fecha límite (más de 7 días), lo borramos.
                if (fileDate < cutoffDate)
                {
                    // Un archivo bloqueado o de solo lectura se salta; la limpieza sigue con los demás.
                    try { File.Delete(filePath); } catch (Exception) { }
                }
            }
        }
        catch (Exception) { } // Capturamos error si no se puede leer la carpeta (no es crítico para el backup actual)
    }

    /// <summary>
    /// Ejecuta la copia de la base de datos (.ixravel) y el archivo de versión (.ver).
    /// </summary>
    /// <returns>True si la copia fue exitosa, False si falló.</returns>
    public static bool PerformBackup()
    {
        string originalDbPath = GetOriginalDatabasePath();
        // A missing source returns false before the backup folder is touched, so no cleanup runs.
        if (!File.Exists(originalDbPath))
        {
            return false; // Source DB missing
        }

        string backupDir = GetBackupDirectory();
        bool success = false;
        
        try
        {
            string currentVersion = GetCurrentAppVersion();
            // Names have one-second resolution. Two runs in the same second share names, and the
            // copy overwrites the earlier .bak.
            string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            
            // Rutas de destino
            string bakFileName = $"IxravelPos_{timestamp}.bak";
            string bakFilePath = Path.Combine(backupDir, bakFileName);
            
            string verFileName = $"IxravelPos_{timestamp}.ver";
            string verFilePath = Path.Combine(backupDir, verFileName);
            
            // 1. Ejecuta la copia del .ixravel
            File.Copy(originalDbPath, bakFilePath, true);
            // La copia conserva la fecha de modificación de la base de datos, y bajo Mono la fecha de
            // creación se lee de ella: sin esto, una base sin cambios en 7 días perdería su backup nuevo.
            File.SetLastWriteTime(bakFilePath, DateTime.Now);

            // 2. Crea el archivo .ver con el contenido de la versión
            File.WriteAllText(verFilePath, currentVersion);

            // This is set only after both files are written. A failure after the copy leaves a
            // .bak without its .ver.
            success = true;
        }
        catch (Exception)
        {
            // En modo silencioso: No mostramos MessageBox, solo retornamos false.
            success = false;
        }

        // Cleanup is tied to success so that a failing run never removes the remaining good
        // copies.
        if (success)
        {
            // Iniciamos la limpieza solo si el backup fue exitoso
            CleanOldBackups(DIAS_DE_RETENCION);
        }
        
        return success;
    }
}
