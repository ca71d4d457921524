// STAND-IN: the point-of-sale program Ixravel_Pos.exe, a whole host program that can't be had here. NorraDex starts it
// after a restore; this one only says that it started, with the database file it finds where the real one reads it.
using System;
using System.IO;

static class Program
{
    static void Main()
    {
        string db = BackupLogic.GetOriginalDatabasePath();
        string size = File.Exists(db) ? new FileInfo(db).Length + " bytes" : "not found";
        Console.WriteLine($"Ixravel_Pos (stand-in) started: database {db}, {size}");
    }
}
