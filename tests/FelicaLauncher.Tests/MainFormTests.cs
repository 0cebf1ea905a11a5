/*
 * Drives the launcher's main window in-process through reflection. Each test opens a MainForm,
 * calls its private event handlers with the form as sender, and reads its private controls and
 * item table to check the result. A card on the reader is simulated by creating or deleting a text
 * file in the working directory. The items and settings files beside the executable are written
 * before a form opens and read back after it closes. Background reading and launched programs are
 * awaited by pumping the message loop in WaitFor, and the three files are removed before and after
 * each test.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FelicaTest;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FelicaLauncher.Tests
{
    // MainForm's handlers driven as its buttons and list do, against stubs/felica
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// A relative path, so the file lives in the test run's working directory; the tests treat
        /// its presence as a card lying on the reader.
        /// </summary>
        const string CardFile = "felica-card.txt";
        const string IdText = "72341280990234119";   // IDm 01 01 02 03 04 05 06 07
        /// <summary>
        /// MainForm loads this file at start and writes it on close. Each line holds an id, a name,
        /// a start program, its options, an end program and its options, separated by tabs, with
        /// options joined by '&amp;'.
        /// </summary>
        static readonly string ItemFile = Application.StartupPath + "\\items.txt";
        /// <summary>
        /// Holds a header line and then the interval and the message switch, as in "500,False".
        /// </summary>
        static readonly string SettingFile = Application.StartupPath + "\\setting.txt";

        /// <summary>
        /// xUnit builds a fresh instance for each test and disposes it afterwards, so the
        /// constructor clears whatever an earlier run left behind.
        /// </summary>
        public MainFormTests()
        {
            // With this check on, touching a control from the reading thread throws
            // InvalidOperationException, so the continuous-read test also proves that updates
            // reach the UI thread through marshalling.
            Control.CheckForIllegalCrossThreadCalls = true;   // as under a debugger on Windows
            Dispose();
        }

        public void Dispose()
        {
            // File.Delete does not throw for a missing file, so no existence check is needed here.
            File.Delete(CardFile);
            File.Delete(ItemFile);
            File.Delete(SettingFile);
        }

        static MainForm Open()
        {
            MainForm form = new MainForm();
            form.Show();
            // Pumps pending messages so the load step that reads items and settings has run before
            // a test looks at the list.
            Application.DoEvents();
            return form;
        }

        static T Get<T>(object form, string name)
        {
            // Only finds private instance fields of the form's own class; a wrong name makes
            // GetField return null, and the test then fails with a NullReferenceException.
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        static void Call(object form, string handler, EventArgs e = null)
        {
            // Passes the form as sender and EventArgs.Empty when no arguments are given, as a
            // click would; an exception inside the handler reaches the test wrapped in
            // TargetInvocationException.
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, e ?? EventArgs.Empty });
        }

        static void Card(bool placed)
        {
            // The tests expect the IDm written here to be shown as IdText.
            if (placed) File.WriteAllText(CardFile, "0101020304050607\n");
            else File.Delete(CardFile);
        }

        static void WaitFor(Func<bool> done)
        {
            // Runs at most 250 rounds of 20 ms, about five seconds; each round pumps messages so
            // that work posted to the form by the reading thread can run.
            for (int i = 0; i < 250 && !done(); i++) {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // Checks once more so a timeout fails the test instead of passing unnoticed.
            Assert.True(done());
        }

        static string Id(MainForm form) { return Get<TextBox>(form, "textBoxId").Text; }
        static string Messages(MainForm form) { return Get<TextBox>(form, "textBoxMessage").Text; }
        static string Status(MainForm form) { return Get<StatusBar>(form, "statusBar").Text; }
        static ListView List(MainForm form) { return Get<ListView>(form, "listViewId"); }
        /// <summary>
        /// The table is keyed by long, so this parameter type makes a literal such as 5 box as a
        /// long and match; an unknown id yields null.
        /// </summary>
        static Item Registered(MainForm form, long id) { return (Item)Get<Hashtable>(form, "itemHolder")[id]; }

        [Fact]
        public void Start_ReadsItemsAndSettings()
        {
            File.WriteAllLines(ItemFile, new[] { "1\tone\t\t\t\t", "2\ttwo\t\t\t\t" });
            File.WriteAllLines(SettingFile, new[] { "#Setting", "500,False" });
            using (MainForm form = Open()) {
                Assert.Equal(2, List(form).Items.Count);
                Assert.Equal("two", List(form).Items[1].SubItems[1].Text);
                Assert.Equal(500m, Get<NumericUpDown>(form, "numericUpDownInterval").Value);
                Assert.False(Get<CheckBox>(form, "checkBoxMessage").Checked);
            }
        }

        [Fact]
        public void Start_BrokenItemsLine_KeepsRowsBefore()
        {
            // The middle line has too few fields, so loading stops there and the row after it is
            // lost as well.
            File.WriteAllLines(ItemFile, new[] { "1\tone\t\t\t\t", "3\tthree\tx", "2\ttwo\t\t\t\t" });
            using (MainForm form = Open()) {
                Assert.Single(List(form).Items);
                Assert.Equal("one", List(form).Items[0].SubItems[1].Text);
            }
        }

        [Fact]
        public void Reset_PrintsVersionAndCopyright_AndGoesOnWhenPortNotOpen()
        {
            using (MainForm form = Open()) {
                // With no port open, the reset reports that and still prints its version lines,
                // leaving the open button enabled.
                Call(form, "buttonInit_Click");
                Assert.Contains("ポートがオープンされていません", Messages(form));
                Assert.Contains("stand-in (stubs/felica)", Messages(form));
                Assert.Contains("not Sony's library", Messages(form));
                Assert.True(Get<Button>(form, "buttonOpen").Enabled);
            }
        }

        [Fact]
        public void OpenAndClose_SwitchButtons()
        {
            using (MainForm form = Open()) {
                for (int i = 0; i < 2; i++) {   // the second 接続 needs no new initialisation
                    Call(form, "buttonOpen_Click");
                    Assert.Contains("firmware", Messages(form));
                    Assert.False(Get<Button>(form, "buttonOpen").Enabled);
                    Assert.True(Get<Button>(form, "buttonClose").Enabled);
                    Assert.True(Get<Button>(form, "buttonRead").Enabled);
                    Assert.True(Get<Button>(form, "buttonReadStart").Enabled);
                    Call(form, "buttonClose_Click");
                    Assert.True(Get<Button>(form, "buttonOpen").Enabled);
                    Assert.False(Get<Button>(form, "buttonClose").Enabled);
                    Assert.False(Get<Button>(form, "buttonRead").Enabled);
                    Assert.False(Get<Button>(form, "buttonReadStart").Enabled);
                }
            }
        }

        [Fact]
        public void ReadOnce_ShowsCardThenNoCard()
        {
            File.WriteAllLines(ItemFile, new[] { IdText + "\tcard\t\t\t\t" });
            using (MainForm form = Open()) {
                Call(form, "buttonOpen_Click");
                Card(true);
                // The registered card's row turns red while the card is read and goes back to
                // black once the card is gone.
                Call(form, "buttonRead_Click");
                Assert.Equal(IdText, Id(form));
                Assert.Equal(Color.Red, List(form).Items[0].ForeColor);
                Card(false);
                Call(form, "buttonRead_Click");
                Assert.Equal("No Card", Id(form));
                Assert.Equal("No Card", Status(form));
                Assert.Equal(Color.Black, List(form).Items[0].ForeColor);
            }
        }

        [Fact]
        public void ContinuousRead_FollowsCardUntilStopped()
        {
            using (MainForm form = Open()) {
                Call(form, "buttonOpen_Click");
                // A 20 ms interval lets the polling thread notice each card change well within
                // WaitFor's limit.
                Get<NumericUpDown>(form, "numericUpDownInterval").Value = 20;
                Call(form, "buttonReadStart_Click");
                Thread thread = Get<Thread>(form, "rxThread");
                Card(true);
                WaitFor(() => Id(form) == IdText);
                Card(false);
                WaitFor(() => Id(form) == "No Card");
                Call(form, "buttonReadStop_Click");
                // This is checked straight after the stop handler returns, so stopping must wait
                // for the thread to end rather than only signal it.
                Assert.False(thread.IsAlive);
                Assert.True(Get<Button>(form, "buttonReadStart").Enabled);
            }
        }

        [Fact]
        public void Register_AddsCardOnce()
        {
            using (MainForm form = Open()) {
                Call(form, "buttonOpen_Click");
                Card(true);
                Call(form, "buttonRead_Click");
                Assert.True(Get<Button>(form, "buttonRegister").Enabled);
                // Registers the ID last read; a second try for the same ID is refused with a
                // status-bar error and adds no row.
                Call(form, "buttonRegister_Click");
                Assert.Equal(IdText, List(form).Items[0].Text);
                Assert.NotNull(Registered(form, long.Parse(IdText)));
                Call(form, "buttonRegister_Click");
                Assert.Single(List(form).Items);
                Assert.Equal("Error: IDは既に登録済みです．", Status(form));
            }
        }

        // double-clicks the selected row and works ItemForm while it is shown
        static void Edit(MainForm form, Action<ItemForm> work)
        {
            // A WinForms timer ticks on the UI thread, so its handler runs inside the message loop
            // that keeps the dialog open while the double-click handler has not yet returned.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate {
                foreach (Form open in Application.OpenForms) {
                    if (open is ItemForm) {
                        // Stopped first so that no later tick starts the work again while it runs
                        // or after the dialog closes.
                        timer.Stop();
                        work((ItemForm)open);
                        return;
                    }
                }
            };
            timer.Start();
            Call(form, "listViewId_DoubleClick");
            timer.Dispose();
        }

        [Fact]
        public void Edit_StoresOnRegisterOnly()
        {
            // An item with only an id and empty fields, so the dialog opens blank.
            File.WriteAllLines(ItemFile, new[] { "5\t\t\t\t\t" });
            using (MainForm form = Open()) {
                List(form).Items[0].Selected = true;
                Edit(form, dialog => {
                    Get<TextBox>(dialog, "textBoxName").Text = "name";
                    Get<TextBox>(dialog, "textBoxProgramStart").Text = "start";
                    // A tab in the options box splits the text into separate options, as the
                    // asserted array shows.
                    Get<TextBox>(dialog, "textBoxOptionStart").Text = "a\tb";
                    Get<TextBox>(dialog, "textBoxProgramEnd").Text = "end";
                    Get<TextBox>(dialog, "textBoxOptionEnd").Text = "c";
                    Get<Button>(dialog, "buttonOK").PerformClick();
                });
                Item item = Registered(form, 5);
                Assert.Equal("name", item.name);
                Assert.Equal(new[] { "a", "b" }, item.optionsStart);
                Assert.Equal("end", item.programEnd);
                Assert.Equal(new[] { "c" }, item.optionsEnd);
                Assert.Equal("name", List(form).Items[0].SubItems[1].Text);
                Edit(form, dialog => {
                    Get<TextBox>(dialog, "textBoxName").Text = "other";
                    // Cancel must leave both the stored item and the row's name unchanged.
                    Get<Button>(dialog, "buttonCancel").PerformClick();
                });
                Assert.Equal("name", item.name);
                Assert.Equal("name", List(form).Items[0].SubItems[1].Text);
            }
        }

        [Fact]
        public void DeleteKey_RemovesRowAndRegistration()
        {
            File.WriteAllLines(ItemFile, new[] { "1\tone\t\t\t\t", "2\ttwo\t\t\t\t" });
            using (MainForm form = Open()) {
                List(form).Items[0].Selected = true;
                // Delete on the selected row drops it from the list and from the item table.
                Call(form, "listViewId_KeyDown", new KeyEventArgs(Keys.Delete));
                Assert.Single(List(form).Items);
                Assert.Equal("2", List(form).Items[0].Text);
                Assert.Null(Registered(form, 1));
            }
        }

        [Fact]
        public void Launch_RunsStartAndEndPrograms_AndSurvivesEndedOrMissingOnes()
        {
            // The temp names are deleted at once, so their later appearance shows that touch ran.
            string placed = Path.GetTempFileName(), removed = Path.GetTempFileName();
            File.Delete(placed);
            File.Delete(removed);
            // The start program touches the first file when the card is placed, and the end
            // program touches the second file when the card is removed.
            File.WriteAllLines(ItemFile, new[] { IdText + "\tcard\t/usr/bin/touch\t" + placed + "\t/usr/bin/touch\t" + removed });
            // the test host keeps going where the launcher alone would die
            Exception died = null;
            // Records any exception that escapes on any thread; the test asserts at the end that
            // none occurred.
            UnhandledExceptionEventHandler watch = (sender, e) => died = (Exception)e.ExceptionObject;
            AppDomain.CurrentDomain.UnhandledException += watch;
            using (MainForm form = Open()) {
                Call(form, "buttonOpen_Click");
                Card(true);
                Call(form, "buttonRead_Click");
                WaitFor(() => File.Exists(placed));
                Thread.Sleep(200);   // touch has ended
                Card(false);
                Call(form, "buttonRead_Click");
                WaitFor(() => File.Exists(removed));
                Thread.Sleep(200);
                // Deleting the file again makes the next placement show up as a second run of the
                // start program.
                File.Delete(placed);
                Card(true);
                Call(form, "buttonRead_Click");
                WaitFor(() => File.Exists(placed));
                // a 除去時 program that cannot be started
                Registered(form, long.Parse(IdText)).programEnd = "/no/such/program";
                Card(false);
                Call(form, "buttonRead_Click");
                // The failure is reported in the messages, naming the program, and the placement
                // after it must still launch the start program.
                WaitFor(() => Messages(form).Contains("/no/such/program"));
                File.Delete(placed);
                Card(true);
                Call(form, "buttonRead_Click");
                WaitFor(() => File.Exists(placed));
            }
            // Unhooked so that later tests do not report into this test's variable.
            AppDomain.CurrentDomain.UnhandledException -= watch;
            File.Delete(placed);
            File.Delete(removed);
            Assert.Null(died);
        }

        [Fact]
        public void Close_SavesItemsAndSettings_ForTheNextStart()
        {
            // Options are stored joined by '&' and come back as an array on the next start.
            File.WriteAllLines(ItemFile, new[] { "7\tseven\tp\to1&o2\tq\t" });
            MainForm form = Open();
            Get<NumericUpDown>(form, "numericUpDownInterval").Value = 300;
            Get<CheckBox>(form, "checkBoxMessage").Checked = false;
            // Closing a shown form runs the closing code that writes both files and also disposes
            // the form.
            form.Close();
            // The items line must round-trip unchanged.
            Assert.Equal(new[] { "7\tseven\tp\to1&o2\tq\t" }, File.ReadAllLines(ItemFile));
            Assert.Contains("300,False", File.ReadAllLines(SettingFile));
            using (MainForm next = Open()) {
                Assert.Equal("seven", List(next).Items[0].SubItems[1].Text);
                Assert.Equal(new[] { "o1", "o2" }, Registered(next, 7).optionsStart);
                Assert.Equal(300m, Get<NumericUpDown>(next, "numericUpDownInterval").Value);
                Assert.False(Get<CheckBox>(next, "checkBoxMessage").Checked);
            }
        }

        [Fact]
        public void Messages_FollowTheSwitch_AndStatusGoesToStatusBar()
        {
            using (MainForm form = Open()) {
                // Util reaches the open form statically; with the switch on, the text lands at the
                // start of the message box.
                Util.PrintMessage("shown");
                Assert.StartsWith("shown", Messages(form));
                Get<CheckBox>(form, "checkBoxMessage").Checked = false;
                Util.PrintMessage("hidden");
                // The overload taking true sends a status message, which goes to the status bar
                // even with messages switched off.
                Util.PrintMessage(true, "status");
                Assert.DoesNotContain("hidden", Messages(form));
                Assert.Equal("status", Status(form));
            }
        }
    }
}
