// Tests of CmUpdate: each runs Form1 as the program does, with the CodeMeter stand-in, the download-server
// stand-in and a settings file written for the case, answers the program's message boxes and file dialog,
// and checks what the program said (its log) and the stick's counter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CmUpdate.Tests
{
    /// <summary>
    /// Each static non-public method whose name starts with Test is one case; Main finds them by
    /// reflection, and a case fails by throwing, normally from Check.
    /// </summary>
    static class Tests
    {
        const string Stick = "3-2184571";
        /// <summary>
        /// A second stick number: no update file in these cases and no zip on the server matches
        /// it.
        /// </summary>
        const string Other = "3-1000001";
        /// <summary>
        /// Attributes that Given wraps in a Setting element; SrcFolder "rau" is the folder that
        /// RauFolder names.
        /// </summary>
        const string Auto = "SrcFolder=\"rau\" Auto=\"ON\"";
        /// <summary>
        /// The debug cases use these attributes, and one of them adds Update="ON".
        /// </summary>
        const string Debug = "ExAuto=\"ON\" Debug=\"ON\" StickNo=\"" + Stick + "\" UC=\"5\"";
        // Form1 reads CmUpdate.env from the folder of the .exe that started the process
        static readonly string Dir = Application.StartupPath;
        static readonly string Temp = Path.GetTempPath();
        static readonly string SticksFile = Temp + "test.sticks";
        static readonly string RauFolder = Path.Combine(Dir, "rau");
        // the sample zip for Stick: update files with FirmUpdateCounter 5 and 6
        static readonly string SampleZip = Path.GetFullPath(Path.Combine(Dir, "../../../stubs/upCm/02184571.zip"));

        /// <summary>
        /// Windows Forms needs a single-threaded apartment for its dialogs, such as the file dialog
        /// the open cases answer.
        /// </summary>
        [STAThread]
        static int Main()
        {
            Environment.SetEnvironmentVariable("CODEMETER_STICKS", SticksFile);
            // Port 0 lets the system pick a free port; server.Port reports the chosen one for the
            // proxy address.
            UpdateServer.UpdateServer server = new UpdateServer.UpdateServer(Path.GetDirectoryName(SampleZip), 0);
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + server.Port);
            int passed = 0, failed = 0;
            // Helpers such as Given and Run don't start with Test and are skipped; GetMethods
            // promises no order, so cases must not depend on each other.
            foreach (MethodInfo test in typeof(Tests).GetMethods(BindingFlags.Static | BindingFlags.NonPublic).Where(m => m.Name.StartsWith("Test")))
            {
                try
                {
                    // Invoke wraps whatever the case throws in TargetInvocationException, so the
                    // catch reports the inner exception's message.
                    test.Invoke(null, null);
                    passed++;
                    Console.WriteLine("ok   " + test.Name);
                }
                catch (TargetInvocationException e)
                {
                    failed++;
                    Console.WriteLine("FAIL " + test.Name + ": " + e.InnerException.Message);
                }
            }
            Console.WriteLine("{0} passed, {1} failed", passed, failed);
            // The exit code is 1 when any case failed, 0 otherwise.
            return failed == 0 ? 0 : 1;
        }

        static void TestStartWithoutSettingsFileAsksToCallSupport()
        {
            Given(null, Stick + " 100458=5");
            Said(Run(null), "サポートセンターへご連絡ください");
        }

        static void TestStartWithoutRuntimeSaysItIsMissing()
        {
            Given("", Stick + " 100458=5");
            // Under Mono the registry is a folder tree, so moving this folder removes the key for
            // the run; finally moves it back even when Said throws, so later cases still see it.
            string key = Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), "LocalMachine/software/wibu-systems/codemeter");
            Directory.Move(key, key + ".off");
            try
            {
                Said(Run(null), "CodeMeterランタイムキットがインストールされていません");
            }
            finally
            {
                Directory.Move(key + ".off", key);
            }
        }

        static void TestNoStickSaysTheKeyIsMissing()
        {
            Given("");
            Said(Run(null), "プロテクトキーが認識できません");
        }

        static void TestTwoSticksAskForOne()
        {
            Given("", Stick + " 100458=5", Other + " 100458=1");
            Said(Run(null), "プロテクトキーの接続を1個にしてください");
        }

        static void TestOneStickShowsItsNumberAndExitCloses()
        {
            Given("", Stick + " 100458=5");
            string shown = null, title = null;
            // The window must close for Run to return, so the press reads the number and the title
            // first and then presses btnExit.
            Run(form => { shown = form.Controls["txtStickNo"].Text; title = form.Text; Press(form, "btnExit"); });
            Check(shown == Stick, "key number shown: " + shown);
            Check(title.EndsWith(" 1.00.00"), "title: " + title);
        }

        static void TestAutoModeAppliesUpdatesInCounterOrder()
        {
            Given(Auto, Stick + " 100458=5");
            Rau("a", Stick, 6);
            Rau("b", Stick, 5);
            Said(Run(null), "更新が完了しました");
            StickIs(Stick + " 100458=7");
        }

        static void TestAutoModeWithoutUpdateFiles()
        {
            Given(Auto, Stick + " 100458=5");
            Said(Run(null), "[開始] 更新ファイルが見つかりませんでした");
        }

        static void TestAutoModeWithFilesForAnotherStickOnly()
        {
            Given(Auto, Stick + " 100458=5");
            Rau("a", Other, 5);
            Said(Run(null), "対象プロテクトキーの更新ファイルが見つかりませんでした");
            StickIs(Stick + " 100458=5");
        }

        static void TestAutoModeWithAppliedFiles()
        {
            Given(Auto, Stick + " 100458=5");
            // Counter 4 is below the stick's 5, so this file is treated as already applied and
            // nothing changes.
            Rau("a", Stick, 4);
            Said(Run(null), "更新ファイルは適用済みでした");
            StickIs(Stick + " 100458=5");
        }

        static void TestDirectUpdateDownloadsAndAppliesTheZip()
        {
            Given("", Stick + " 100458=5");
            Said(Run(form => Press(form, "btnDirect")), "更新が完了しました");
            StickIs(Stick + " 100458=7");
        }

        static void TestExAutoWithNoZipOnTheServerSaysNotFound()
        {
            // The server folder has no zip for Other, so the server answers 404.
            Given("ExAuto=\"ON\"", Other + " 100458=5");
            Said(Run(null), "対象の更新ファイルが見つかりませんでした");
        }

        static void TestOpenZipAppliesItsUpdates()
        {
            Given("", Stick + " 100458=5");
            // The file dialog is answered with SampleZip, giving the same 5 to 7 as the direct
            // download.
            Said(Run(form => Press(form, "btnOpen"), SampleZip), "更新が完了しました");
            StickIs(Stick + " 100458=7");
        }

        static void TestOpenUpdateFileAppliesIt()
        {
            Given("", Stick + " 100458=5");
            // Rau returns the file's path, so the dialog opens that single file: one step, 5 to 6.
            Said(Run(form => Press(form, "btnOpen"), Rau("a", Stick, 5)), "更新が完了しました");
            StickIs(Stick + " 100458=6");
        }

        static void TestDebugModeOnlyUnpacksTheDownload()
        {
            Given(Debug);
            string unpacked = Temp + "02184571";
            // Deleted first, so the File.Exists check below proves this run unpacked the zip.
            if (Directory.Exists(unpacked)) Directory.Delete(unpacked, true);
            bool enabled = true;
            string log = Run(form => { enabled = form.Controls["btnDirect"].Enabled; Press(form, "btnExit"); });
            Check(File.Exists(Path.Combine(unpacked, "2184571-2.WibuCmRaU")), "the zip was not unpacked");
            Check(!log.Contains("[結果]"), "an update was tried");
            Check(!enabled, "the buttons stay enabled after the download");
        }

        static void TestDebugModeUpdateIsRefusedWithoutKeyHandle()
        {
            Given(Debug + " Update=\"ON\"");
            string log = Run(null);
            Said(log, "更新でエラーが発生しています");
            Said(log, "Invalid handle.");
        }

        // CmUpdate.env with these attributes (null: no settings file), the attached sticks, an empty update folder
        static void Given(string setting, params string[] sticks)
        {
            string env = Path.Combine(Dir, "CmUpdate.env");
            if (setting == null) File.Delete(env);
            else File.WriteAllText(env, "<Setting " + setting + " />");
            File.WriteAllLines(SticksFile, sticks);
            // Emptied each case, so update files from an earlier case don't reach the next.
            if (Directory.Exists(RauFolder)) Directory.Delete(RauFolder, true);
            Directory.CreateDirectory(RauFolder);
        }

        static string Rau(string name, string stick, int counter)
        {
            string path = Path.Combine(RauFolder, name + ".WibuCmRaU");
            File.WriteAllText(path, "[Update " + stick + " 100458]\r\nFirmUpdateCounter=" + counter + "\r\n");
            return path;
        }

        // Runs the program until its window closes: its message boxes are closed, its file dialog is answered
        // with openFile, and once the window is shown, press is done with it. Returns the program's log.
        static string Run(Action<Form> press, string openFile = null)
        {
            Form1 form = new Form1();
            // A 30-second limit; the Tick handler closes the window when it passes.
            DateTime end = DateTime.Now.AddSeconds(30);
            bool pressed = false, timedOut = false;
            // A Windows Forms timer ticks on the UI thread, also while a modal message box or
            // dialog runs its own loop, so it can close or answer them.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // ToArray takes a snapshot first, since closing a form changes OpenForms while it
                // is being walked.
                foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (open.GetType().Name == "MessageBoxForm")
                    {
                        open.Close();
                    }
                    else if (open.GetType().Name == "DialogForm")
                    {
                        // The visible editable combo box is the file-name field; filling it and
                        // clicking Open returns openFile to the program.
                        Find<ComboBox>(open).First(box => box.Visible && box.DropDownStyle == ComboBoxStyle.DropDown).Text = openFile;
                        Find<Button>(open).First(button => button.Text == "Open").PerformClick();
                    }
                }
                // pressed makes the press run once, on the first tick that finds the window shown.
                if (form.Visible && !pressed)
                {
                    pressed = true;
                    // pressed from the message loop: the timer does not tick again inside its own Tick
                    if (press != null) form.BeginInvoke(press, form);
                }
                if (DateTime.Now > end)
                {
                    timedOut = true;
                    form.Close();
                }
            };
            timer.Start();
            Application.Run(form);
            timer.Dispose();
            // A run cut off by the time limit fails here, after the window is gone.
            Check(!timedOut, "the window did not close");
            return File.ReadAllText(Temp + "CmUpdate.log");
        }

        /// <summary>
        /// Walks nested controls depth-first, since a dialog's combo boxes and buttons can sit
        /// inside containers.
        /// </summary>
        static IEnumerable<T> Find<T>(Control parent) where T : Control
        {
            foreach (Control control in parent.Controls)
            {
                if (control is T) yield return (T)control;
                foreach (T inner in Find<T>(control)) yield return inner;
            }
        }

        /// <summary>
        /// Controls[button] looks up by Name among the form's direct children only; PerformClick
        /// runs the click handler right away.
        /// </summary>
        static void Press(Form form, string button)
        {
            ((Button)form.Controls[button]).PerformClick();
        }

        static void Said(string log, string message)
        {
            Check(log.Contains(message), "not said: " + message + "\n" + log);
        }

        static void StickIs(string expected)
        {
            // Trim removes the line end File.WriteAllLines added, so a one-stick file compares
            // equal to its single line.
            string stick = File.ReadAllText(SticksFile).Trim();
            Check(stick == expected, "stick: " + stick);
        }

        static void Check(bool condition, string what)
        {
            // A plain exception; Invoke wraps it, and Main prints its message as the failure
            // reason.
            if (!condition) throw new Exception(what);
        }
    }
}
