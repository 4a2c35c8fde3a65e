/*
 * Drives Form1 end to end through its private controls, read by reflection, against a serial port
 * under /tmp, a capture file read back as what was sent, and a local MySQL database. Start seeds
 * device1 in the registry before building the form, so the form connects there. Modal dialogs are
 * answered by WhenShown timers registered before the click that opens them. Asynchronous work is
 * awaited with Wait, which pumps messages. Tests share the registry key, port and capture file, so
 * parallel runs are disabled.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using easyRadioCompanion;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

//Each test drives Form1 as Program builds it, on the stand-in serial pair (stubs/serial-pair.sh)
public class Form1Tests
{
    /// <summary>
    /// Five colon-separated fields in the order rs232_setup saves them; the status line is expected
    /// to show this one as "/tmp/er_port 9600 8N1".
    /// </summary>
    const string Device = "/tmp/er_port:9600:8:1:NONE";

    /// <summary>
    /// Opens or creates the same current-user key rs232_setup writes, so tests can seed and read
    /// device entries directly.
    /// </summary>
    static RegistryKey Settings()
    {
        return Registry.CurrentUser.CreateSubKey("Software\\RENVOVIA\\er_companion\\Settings");
    }

    static Form1 Start()
    {
        // Seeded before the constructor runs because the form opens device1 as it starts, as
        // StartOpensDevice1 checks.
        Settings().SetValue("device1", Device);
        Form1 form = new Form1();
        form.Show();
        return form;
    }

    static T Get<T>(object owner, string name)
    {
        // A wrong name makes GetField return null, so the call throws NullReferenceException
        // rather than failing with a clear message.
        return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    static void Wait(Func<bool> done)
    {
        // Gives up after 15 seconds without throwing, leaving the next Assert to report the
        // failure.
        DateTime end = DateTime.Now.AddSeconds(15);
        while (!done() && DateTime.Now < end)
        {
            // Pumps the message queue on the test thread so UI updates and background-worker
            // completions posted to it can run while polling.
            Application.DoEvents();
            System.Threading.Thread.Sleep(20);
        }
    }

    //acts on the next form of that kind once it is shown (for ShowDialog)
    static void WhenShown(Func<Form, bool> kind, Action<Form> act)
    {
        // A WinForms timer is used because PerformClick on the opener blocks inside ShowDialog's
        // modal loop, and that loop still dispatches Tick on this thread every 200 ms.
        Timer timer = new Timer();
        timer.Interval = 200;
        timer.Tick += delegate
        {
            Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(kind);
            if (dialog != null)
            {
                // Disposed before act so no later tick finds the same dialog again.
                timer.Dispose();
                act(dialog);
            }
        };
        timer.Start();
    }

    [Fact]
    public void StartOpensDevice1()
    {
        using (Form1 form = Start())
        {
            Assert.Equal("easyRadio Companion 3.14", form.Text);
            Assert.Equal("Connected to:  device1    (/tmp/er_port 9600 8N1)", Get<ToolStripStatusLabel>(form, "toolStripStatusLabel3").Text);
            Assert.True(Get<System.IO.Ports.SerialPort>(form, "serialPort1").IsOpen);
            Assert.Equal(new[] { "tabPage1", "tabPage3", "tabPage5", "tabPage7" }, Get<TabControl>(form, "tabControl1").TabPages.Cast<TabPage>().Select(p => p.Name));
            // The update button stays disabled until a firmware file is loaded; see
            // LoadAndUpdateSendsTheDecryptedHex.
            Assert.False(Get<Button>(form, "button23").Enabled);
        }
    }

    [Fact]
    public void Rs232SettingsSavesWhatSetupPortReads()
    {
        using (Form1 form = Start())
        {
            // Registered before the menu click, which only returns once the dialog closes.
            // comboBox1 is set first because choosing a device reloads the other boxes, which
            // would otherwise overwrite the values set here.
            WhenShown(f => f is rs232_setup, dialog =>
            {
                Get<ComboBox>(dialog, "comboBox1").SelectedItem = "3";
                Get<ComboBox>(dialog, "comboBox2").Text = "/tmp/er_port";
                Get<ComboBox>(dialog, "comboBox3").SelectedItem = "19200";
                Get<ComboBox>(dialog, "comboBox4").SelectedItem = "7";
                Get<ComboBox>(dialog, "comboBox5").SelectedItem = "2";
                Get<ComboBox>(dialog, "comboBox6").SelectedItem = "XON/XOFF";
                Get<Button>(dialog, "button1").PerformClick();
            });
            Get<ToolStripMenuItem>(form, "rS232SettingsToolStripMenuItem").PerformClick();
            Assert.Equal("/tmp/er_port:19200:7:2:XON/XOFF", Settings().GetValue("device3"));

            // toolStripMenuItem11 is the third of device items 9 to 12, so this reopens the port
            // with device3's saved settings.
            Get<ToolStripMenuItem>(form, "toolStripMenuItem11").PerformClick();
            System.IO.Ports.SerialPort port = Get<System.IO.Ports.SerialPort>(form, "serialPort1");
            Assert.True(port.IsOpen);
            Assert.Equal(System.IO.Ports.StopBits.Two, port.StopBits);
            Assert.Equal(System.IO.Ports.Handshake.XOnXOff, port.Handshake);
        }
    }

    [Fact]
    public void SelectDeviceOpensItsPortAndShowsTooltips()
    {
        // device2 has all five fields; device4 has only two, for the check below.
        Settings().SetValue("device2", "/tmp/er_port:4800:8:1:HARDWARE (RTS/CTS)");
        Settings().SetValue("device4", "/tmp/er_port:4800");
        using (Form1 form = Start())
        {
            Get<ToolStripMenuItem>(form, "toolStripMenuItem10").PerformClick();
            // Only the clicked device's item is checked; items 9 to 12 correspond to device1 to
            // device4.
            Assert.Equal(new[] { false, true, false, false }, new[] { 9, 10, 11, 12 }.Select(i => Get<ToolStripMenuItem>(form, "toolStripMenuItem" + i).Checked));
            Assert.Equal("Connected to:  device2    (/tmp/er_port 4800 8N1)", Get<ToolStripStatusLabel>(form, "toolStripStatusLabel3").Text);
            Assert.Equal(4800, Get<System.IO.Ports.SerialPort>(form, "serialPort1").BaudRate);

            //a value without five fields leaves the port as it was
            Get<ToolStripMenuItem>(form, "toolStripMenuItem12").PerformClick();
            Assert.True(Get<System.IO.Ports.SerialPort>(form, "serialPort1").IsOpen);
            Assert.StartsWith("Connected to:  device2", Get<ToolStripStatusLabel>(form, "toolStripStatusLabel3").Text);

            // OnMouseEnter is protected, so it is invoked through reflection to simulate hovering;
            // the tooltips are expected to be filled in at that moment.
            typeof(ToolStripItem).GetMethod("OnMouseEnter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Get<ToolStripMenuItem>(form, "selectDeviceToolStripMenuItem"), new object[] { EventArgs.Empty });
            Assert.Equal("Port:\t\t/tmp/er_port\nBAUD:\t\t4800\nData Bits:\t8\nStop Bits:\t1\nHandshaking:\tHARDWARE (RTS/CTS)", Get<ToolStripMenuItem>(form, "toolStripMenuItem10").ToolTipText);
        }
    }

    [Fact]
    public void AboutShowsVersionAndExitCloses()
    {
        // Not in a using block because the Exit item is expected to dispose the form itself.
        Form1 form = Start();
        string shown = null;
        WhenShown(f => f is about1, dialog =>
        {
            // about1 holds exactly one Label, so Single finds the version text.
            shown = dialog.Controls.OfType<Label>().Single().Text;
            dialog.Close();
        });
        Get<ToolStripMenuItem>(form, "aboutToolStripMenuItem").PerformClick();
        Assert.Equal("easyRadio Companion 3.14", shown);

        Get<ToolStripMenuItem>(form, "exitToolStripMenuItem").PerformClick();
        Assert.True(form.IsDisposed);
    }

    [Fact]
    public void HoveringAPanelShowsOnlyItsArrow()
    {
        using (Form1 form = Start())
        {
            // Simulates the mouse entering panel3; only the third arrow is expected to be visible.
            typeof(Control).GetMethod("OnMouseEnter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Get<Panel>(form, "panel3"), new object[] { EventArgs.Empty });
            Assert.Equal(new[] { false, false, true, false, false }, new[] { "tealarrow", "greenarrow", "pukearrow", "redarrow", "blackarrow" }.Select(a => Get<PictureBox>(form, a).Visible));

            // The two toolbar buttons are expected to act as a pair: checking one clears the
            // other.
            Get<ToolStripButton>(form, "toolStripButton2").PerformClick();
            Assert.False(Get<ToolStripButton>(form, "toolStripButton1").Checked);
            Assert.True(Get<ToolStripButton>(form, "toolStripButton2").Checked);
        }
    }

    [Fact]
    public void ModuleInformationShowsVersionSerialAndDate()
    {
        // Delete then insert so a rerun leaves a single row for module 10001; its date is what the
        // form formats as "Tuesday 5th March 2024".
        MySqlConnector.MySqlCommand command = new MySqlConnector.MySqlCommand("DELETE FROM module WHERE ModuleID = 10001; INSERT INTO module VALUES (10001, '2024-03-05')",
            new MySqlConnector.MySqlConnection("Server=127.0.0.1;Port=3307;User ID=root;Password=<DB_PASSWORD>;Database=er_programmer"));
        command.Connection.Open();
        command.ExecuteNonQuery();
        using (Form1 form = Start())
        {
            RichTextBox shown = Get<RichTextBox>(form, "richTextBox2");
            // The serial number 10001 comes from the module's reply to ER_CMD#S? and is the key
            // the form looks up.
            Get<Button>(form, "button1").PerformClick();
            Assert.Equal("Module Version:\tER400TRS-03 V1.0.0\nSerial Number:\t10001\nDate Manufactured:\tTuesday 5th March 2024\n", shown.Text);
            // richTextBox1 receives the traffic log, so the serial query must appear there.
            Assert.Contains("ER_CMD#S?", Get<RichTextBox>(form, "richTextBox1").Text);

            // With the row gone, the same lookup finds nothing and the date line reads Unknown.
            command.CommandText = "DELETE FROM module WHERE ModuleID = 10001";
            command.ExecuteNonQuery();
            Get<Button>(form, "button1").PerformClick();
            Assert.EndsWith("Date Manufactured:\tUnknown", shown.Text);
        }
    }

    [Fact]
    public void TerminalSendsAndShowsTheEcho()
    {
        using (Form1 form = Start())
        {
            TabControl tabs = Get<TabControl>(form, "tabControl1");
            tabs.SelectedTab = Get<TabPage>(form, "tabPage3");
            Get<TextBox>(form, "textBox12").Text = "hello module";
            Get<Button>(form, "button8").PerformClick();
            Wait(() => Get<RichTextBox>(form, "richTextBox3").Text.Contains("hello module"));
            Assert.Contains("hello module", Get<RichTextBox>(form, "richTextBox3").Text);

            // timer1 is expected to run only while tabPage3 is selected.
            Get<CheckBox>(form, "checkBox3").Checked = true;
            Assert.True(Get<Timer>(form, "timer1").Enabled);
            tabs.SelectedTab = Get<TabPage>(form, "tabPage1");
            Assert.False(Get<Timer>(form, "timer1").Enabled);
            // Leaving the tab also lets backgroundWorker1 finish; Wait covers the time it takes.
            Wait(() => !Get<System.ComponentModel.BackgroundWorker>(form, "backgroundWorker1").IsBusy);
            Assert.False(Get<System.ComponentModel.BackgroundWorker>(form, "backgroundWorker1").IsBusy);
        }
    }

    [Fact]
    public void TestSendsReachTheModule()
    {
        using (Form1 form = Start())
        {
            // The capture file grows across tests, so only bytes written after this offset are
            // examined.
            long start = new FileInfo("/tmp/er_capture").Length;
            Get<TabControl>(form, "tabControl1").SelectedTab = Get<TabPage>(form, "tabPage3");
            Get<Button>(form, "button32").PerformClick();
            Get<Button>(form, "button43").PerformClick();
            Func<string> sent = () => File.ReadAllText("/tmp/er_capture").Substring((int)start);
            Wait(() => sent().EndsWith(" 999\r\n"));
            Assert.StartsWith("abcdefghijklmnopqrstuvwxyz123456789#0123456789<Enter Your Text Here the Click Send> 0\r\n", sent());
            // Counting newline characters gives the line total, since the text ends with one.
            Assert.Equal(1000, sent().Split('\n').Length - 1);
        }
    }

    //types the file's path into the next file dialog (Mono's own form) and opens it
    static void Choose(string file)
    {
        // rs232_setup is excluded because it also holds combo boxes, which are all this match
        // checks for.
        WhenShown(f => f.Controls.OfType<ComboBox>().Any() && !(f is rs232_setup), dialog =>
        {
            Button open = (Button)dialog.AcceptButton;
            dialog.Controls.OfType<ComboBox>().First(c => c.Top == open.Top).Text = file; //the file name box, beside Open
            open.PerformClick();
        });
    }

    [Fact]
    public void FileViewShowsTheFile()
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "first line\nsecond line\n");
        using (Form1 form = Start())
        {
            Get<TabControl>(form, "tabControl1").SelectedTab = Get<TabPage>(form, "tabPage7");
            Choose(file);
            // The dialog opened by button19 is answered by Choose, registered just above.
            Get<Button>(form, "button19").PerformClick();
            Assert.Equal("first line\nsecond line\n", Get<RichTextBox>(form, "richTextBox4").Text);
        }
    }

    /// <summary>
    /// Three lines ending in \n here; once sent, each is expected to end in \r\n.
    /// </summary>
    const string Hex = ":020000040000FA\n:0400000001020304F2\n:00000001FF\n";

    //builds an ER900TRS-03 V1.2.3 .erf with power save from a hex file, as button33 does
    static Form1 StartAndBuild(string hexFile)
    {
        File.WriteAllText(hexFile, Hex);
        Form1 form = Start();
        Get<TabControl>(form, "tabControl1").SelectedTab = Get<TabPage>(form, "tabPage5");
        Get<TextBox>(form, "textBox35").Text = hexFile;
        // Combo index 2 and the version numbers 1, 2 and 3 become the first four header bytes,
        // read back as ER900TRS-03 V1.2.3.
        Get<ComboBox>(form, "comboBox33").SelectedIndex = 2;
        for (int i = 1; i <= 3; i++)
        {
            Get<NumericUpDown>(form, "numericUpDown" + i).Value = i;
        }
        Get<CheckBox>(form, "checkBox7").Checked = true;
        Get<Button>(form, "button33").PerformClick();
        return form;
    }

    [Fact]
    public void BuildWritesHeaderAndEncryptedHex()
    {
        string hexFile = Path.GetTempFileName() + ".hex";
        StartAndBuild(hexFile).Dispose();
        byte[] erf = File.ReadAllBytes(Path.ChangeExtension(hexFile, "erf"));
        // The header holds the combo index, the three version numbers, then 11, then 1 with
        // checkBox7 checked.
        Assert.Equal(new byte[] { 2, 1, 2, 3, 11, 1 }, erf.Take(6));
        // After the six header bytes, each byte is XORed with its position masked to 7 bits, so
        // the mask cycles every 128 bytes: body byte 130 is XORed with 2. XORing again restores
        // the text.
        Assert.Equal(Hex, new string(erf.Skip(6).Select((b, i) => (char)(b ^ (i & 0x7F))).ToArray()));
    }

    [Fact]
    public void LoadAndUpdateSendsTheDecryptedHex()
    {
        string hexFile = Path.GetTempFileName() + ".hex";
        using (Form1 form = StartAndBuild(hexFile))
        {
            Button update = Get<Button>(form, "button23");
            Choose(Path.ChangeExtension(hexFile, "erf"));
            Get<Button>(form, "button35").PerformClick();
            // Loading the .erf fills the label from its header and enables the update button.
            Assert.Equal("Firmware file: ER900TRS-03 V1.2.3", Get<Label>(form, "label60").Text);
            Assert.True(update.Enabled);

            long start = new FileInfo("/tmp/er_capture").Length;
            update.PerformClick();
            // The update button is disabled while sending and enabled again at the end, which Wait
            // polls for.
            Wait(() => update.Enabled);
            // Exactly the decrypted hex reaches the port, with each line ending turned into CR LF.
            Assert.Equal(Hex.Replace("\n", "\r\n"), File.ReadAllText("/tmp/er_capture").Substring((int)start));
            Assert.Equal(100, Get<ProgressBar>(form, "progressBar1").Value);

            // A header whose first byte is 4, with no body, is expected to be rejected and to
            // disable update again.
            File.WriteAllBytes(hexFile, new byte[] { 4, 1, 2, 3, 11, 0 });
            Choose(hexFile);
            Get<Button>(form, "button35").PerformClick();
            Assert.Equal("Bad Firmware File", Get<Label>(form, "label60").Text);
            Assert.False(update.Enabled);
        }
    }
}
