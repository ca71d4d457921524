/*
 * Tests NorraDex's jobs: the auto-backup job runs as a separate process, and the key gate and
 * restore forms are driven in this process by clicking their buttons. Modal dialogs are answered
 * by a timer that must be started before the click that opens them, since that click does not
 * return until the dialog closes. Every dialog title it sees goes into captions, so tests can
 * check which dialogs appeared and in what order. Parallel runs are turned off because all tests
 * share one database file and one Backups folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorraDex.Tests
{
    // The jobs of NorraDex, run on the real database file and the Backups folder beside NorraDex.exe in the test
    // output. Each test empties Backups and puts the database file back as it found it.
    public class JobTests : IDisposable
    {
        static readonly string Db = BackupLogic.GetOriginalDatabasePath();
        static readonly string Backups = BackupLogic.GetBackupDirectory();
        static readonly string Version = BackupLogic.GetCurrentAppVersion();
        /// <summary>
        /// Read when the test object is built, before any test writes the database; null means
        /// there was no file, so Dispose deletes whatever the test made.
        /// </summary>
        readonly byte[] dbBefore = File.Exists(Db) ? File.ReadAllBytes(Db) : null;
        readonly List<string> captions = new List<string>();

        public JobTests()
        {
            // The database folder must exist before the tests write the file with
            // File.WriteAllText.
            Directory.CreateDirectory(Path.GetDirectoryName(Db));
            // Only files are deleted; this lets the tests treat every .bak in the folder as one
            // they wrote or the job made.
            foreach (string file in Directory.GetFiles(Backups)) File.Delete(file);
        }

        public void Dispose()
        {
            if (dbBefore != null) File.WriteAllBytes(Db, dbBefore);
            else File.Delete(Db);
        }

        static int RunAutoBackup()
        {
            // Starts the NorraDex.exe copied beside the test assembly with the "auto-backup"
            // argument; nobody answers its window, so it must finish on its own.
            var start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NorraDex.exe"), "auto-backup") { UseShellExecute = false };
            using (Process process = Process.Start(start))
            {
                // The test waits at most 30 seconds; the assertion fails before ExitCode is read
                // from a process that is still running.
                Assert.True(process.WaitForExit(30000), "the window did not close by itself");
                return process.ExitCode;
            }
        }

        [Fact]
        public void AutoBackup_CopiesTheDatabaseWritesItsVersionAndDropsWeekOldBackups()
        {
            // Accented text checks that the copy keeps the content as written.
            File.WriteAllText(Db, "ventas del día");
            // A database left unchanged for over a week still gets a backup that the cleanup keeps.
            File.SetLastWriteTime(Db, DateTime.Now.AddDays(-8));
            // Names follow the backup pattern. The 20000102 pair keeps a fresh write time, so the
            // cleanup goes by write time, not by the date in the name. The notes file is eight
            // days old but is still kept.
            string[] old = { "IxravelPos_20000101_000000.bak", "IxravelPos_20000101_000000.ver" };
            string[] kept = { "IxravelPos_20000102_000000.bak", "IxravelPos_20000102_000000.ver", "IxravelPos_notas.txt" };
            foreach (string name in old.Concat(kept)) File.WriteAllText(Path.Combine(Backups, name), "x");
            foreach (string name in old.Append(kept[2])) File.SetLastWriteTime(Path.Combine(Backups, name), DateTime.Now.AddDays(-8));

            Assert.Equal(0, RunAutoBackup());

            // Single requires exactly one new .bak beside the kept one.
            string bak = Directory.GetFiles(Backups, "*.bak").Single(file => !kept.Contains(Path.GetFileName(file)));
            Assert.Matches(@"^IxravelPos_\d{8}_\d{6}\.bak$", Path.GetFileName(bak));
            Assert.Equal("ventas del día", File.ReadAllText(bak));
            Assert.Equal(Version, File.ReadAllText(Path.ChangeExtension(bak, ".ver")));
            Assert.All(old, name => Assert.False(File.Exists(Path.Combine(Backups, name))));
            Assert.All(kept, name => Assert.True(File.Exists(Path.Combine(Backups, name))));
        }

        [Fact]
        public void AutoBackup_WithoutTheDatabaseWritesNothingAndStillCloses()
        {
            File.Delete(Db);
            Assert.Equal(0, RunAutoBackup());
            Assert.Empty(Directory.GetFiles(Backups));
        }

        // Answers, in order, the modal dialogs that the next click opens: a reply is the text of the button to press,
        // or a path to type into the file dialog before pressing "Open". Each dialog's caption goes to captions.
        void Answer(params string[] replies)
        {
            var queue = new Queue<string>(replies);
            var answered = new HashSet<Form>();
            // A Windows Forms timer ticks on the message loop, and a modal dialog keeps that loop
            // running, so the tick can press a dialog's button while PerformClick is still
            // blocked.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // Forms already answered may still be listed while they close, so they are skipped
                // to avoid answering them twice.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().IsNested && !answered.Contains(f));
                if (dialog == null) return;
                answered.Add(dialog);
                captions.Add(dialog.Text);
                string reply = queue.Dequeue();
                // Stopping after the last reply means a later Answer call uses its own timer and
                // queue.
                if (queue.Count == 0) timer.Stop();
                // A reply that contains "/" is a path: it goes into the file dialog's editable
                // combo box, and "Open" is pressed. A reply such as "Cancel" is pressed as a
                // button.
                if (reply.Contains("/"))
                {
                    dialog.Controls.OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = reply;
                    reply = "Open";
                }
                dialog.Controls.OfType<Button>().First(button => button.Text == reply).PerformClick();
            };
            timer.Start();
        }

        [Fact]
        public void KeyGate_WrongKeyShowsTheErrorClearsTheFieldAndKeepsTheGate()
        {
            using (var gate = new KeyVerificationForm())
            {
                gate.Show();
                gate.Controls["txtClaveManager"].Text = "no es la clave";
                // Set up before the click, because the click opens the message box and blocks.
                Answer("OK");
                ((Button)gate.Controls["btnVerificar"]).PerformClick();

                Assert.Equal(new[] { "Seguridad" }, captions);
                Assert.Equal("", gate.Controls["txtClaveManager"].Text);
                Assert.NotEqual(DialogResult.OK, gate.DialogResult);
                Assert.True(gate.Visible);
            }
        }

        static string WriteBackup(string name, string version)
        {
            string bak = Path.Combine(Backups, name + ".bak");
            File.WriteAllText(bak, "copia " + name);
            // A null version writes no .ver file, giving a backup whose version is unknown.
            if (version != null) File.WriteAllText(Path.ChangeExtension(bak, ".ver"), version);
            return bak;
        }

        void Choose(RestauracionForm form, params string[] replies)
        {
            Answer(replies);
            ((Button)form.Controls["btnBuscar"]).PerformClick();
        }

        static string Status(RestauracionForm form) => form.Controls["txtSelectedFile"].Text;

        static Button RestoreButton(RestauracionForm form) => (Button)form.Controls["btnRestaurar"];

        [Fact]
        public void ChooseBackup_MatchingVersionShowsItsDateAndEnablesRestoreUntilCancelled()
        {
            using (var form = new RestauracionForm())
            {
                form.Show();
                // The trailing "\r\n" must still count as a match. The date in the status is read
                // from the name: 20261213_124414 becomes domingo, 13 de diciembre de 2026 a las
                // 12:44:14.
                Choose(form, WriteBackup("IxravelPos_20261213_124414", Version + "\r\n"));
                Assert.Equal($"✅ Versión OK (v{Version}). Restaurarás el backup el día domingo, 13 de diciembre de 2026 a las 12:44:14.", Status(form));
                Assert.True(RestoreButton(form).Enabled);

                // Cancelling the file dialog clears the earlier choice.
                Choose(form, "Cancel");
                Assert.Equal("Ningún archivo seleccionado", Status(form));
                Assert.False(RestoreButton(form).Enabled);
            }
        }

        [Fact]
        public void ChooseBackup_OtherOrMissingVersionIsRefused()
        {
            foreach (var (name, version) in new[] { ("IxravelPos_20261201_080000", "0.9.0.0"), ("IxravelPos_20261202_080000", null) })
            {
                using (var form = new RestauracionForm())
                {
                    form.Show();
                    // After the file dialog, "OK" closes the version error message. For the
                    // missing .ver case the status shows DESCONOCIDA.
                    Choose(form, WriteBackup(name, version), "OK");
                    Assert.Equal($"❌ INCOMPATIBLE. Sistema: v{Version}. Backup: v{version ?? "DESCONOCIDA"}.", Status(form));
                    Assert.Equal("ERROR: Incompatibilidad de Versión", captions.Last());
                    Assert.False(RestoreButton(form).Enabled);
                }
            }
        }

        [Fact]
        public void Restore_YesCopiesTheBackupOverTheDatabaseAndNoLeavesIt()
        {
            File.WriteAllText(Db, "datos actuales");
            string bak = WriteBackup("IxravelPos_20261213_124414", Version);
            Exception failure = null;
            // A restore ends with Application.Exit, which stops every later message loop of its thread: the forms run
            // on a thread of their own.
            var thread = new System.Threading.Thread(() =>
            {
                try
                {
                    using (var form = new RestauracionForm())
                    {
                        form.Show();
                        Choose(form, bak);
                        // Answering "No" to the confirmation must leave the database as it was.
                        Answer("No");
                        RestoreButton(form).PerformClick();
                        Assert.Equal("datos actuales", File.ReadAllText(Db));

                        Answer("Yes", "OK");
                        RestoreButton(form).PerformClick();
                        Assert.Equal(File.ReadAllText(bak), File.ReadAllText(Db));
                        // The first two captions come from the file dialog and the refused
                        // confirmation.
                        Assert.Equal(new[] { "CONFIRMAR RESTAURACIÓN FINAL", "Restauración Exitosa" }, captions.Skip(2));
                    }
                }
                catch (Exception e) { failure = e; }
            });
            // Windows Forms dialogs such as the file dialog need a single-threaded apartment.
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            thread.Join();
            // An assertion that fails on the worker thread is thrown again here so that xUnit
            // reports it.
            if (failure != null) throw failure;
        }
    }
}
