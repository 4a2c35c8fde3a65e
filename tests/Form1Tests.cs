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
    const string Device = "/tmp/er_port:9600:8:1:NONE";

    static RegistryKey Settings()
    {
        return Registry.CurrentUser.CreateSubKey("Software\\RENVOVIA\\er_companion\\Settings");
    }

    static Form1 Start()
    {
        Settings().SetValue("device1", Device);
        Form1 form = new Form1();
        form.Show();
        return form;
    }

    static T Get<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    static void Wait(Func<bool> done)
    {
        DateTime end = DateTime.Now.AddSeconds(15);
        while (!done() && DateTime.Now < end)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(20);
        }
    }

    //acts on the next form of that kind once it is shown (for ShowDialog)
    static void WhenShown(Func<Form, bool> kind, Action<Form> act)
    {
        Timer timer = new Timer();
        timer.Interval = 200;
        timer.Tick += delegate
        {
            Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(kind);
            if (dialog != null)
            {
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
            Assert.False(Get<Button>(form, "button23").Enabled);
        }
    }

    [Fact]
    public void Rs232SettingsSavesWhatSetupPortReads()
    {
        using (Form1 form = Start())
        {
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
        Settings().SetValue("device2", "/tmp/er_port:4800:8:1:HARDWARE (RTS/CTS)");
        Settings().SetValue("device4", "/tmp/er_port:4800");
        using (Form1 form = Start())
        {
            Get<ToolStripMenuItem>(form, "toolStripMenuItem10").PerformClick();
            Assert.Equal(new[] { false, true, false, false }, new[] { 9, 10, 11, 12 }.Select(i => Get<ToolStripMenuItem>(form, "toolStripMenuItem" + i).Checked));
            Assert.Equal("Connected to:  device2    (/tmp/er_port 4800 8N1)", Get<ToolStripStatusLabel>(form, "toolStripStatusLabel3").Text);
            Assert.Equal(4800, Get<System.IO.Ports.SerialPort>(form, "serialPort1").BaudRate);

            //a value without five fields leaves the port as it was
            Get<ToolStripMenuItem>(form, "toolStripMenuItem12").PerformClick();
            Assert.True(Get<System.IO.Ports.SerialPort>(form, "serialPort1").IsOpen);
            Assert.StartsWith("Connected to:  device2", Get<ToolStripStatusLabel>(form, "toolStripStatusLabel3").Text);

            typeof(ToolStripItem).GetMethod("OnMouseEnter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Get<ToolStripMenuItem>(form, "selectDeviceToolStripMenuItem"), new object[] { EventArgs.Empty });
            Assert.Equal("Port:\t\t/tmp/er_port\nBAUD:\t\t4800\nData Bits:\t8\nStop Bits:\t1\nHandshaking:\tHARDWARE (RTS/CTS)", Get<ToolStripMenuItem>(form, "toolStripMenuItem10").ToolTipText);
        }
    }

    [Fact]
    public void AboutShowsVersionAndExitCloses()
    {
        Form1 form = Start();
        string shown = null;
        WhenShown(f => f is about1, dialog =>
        {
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
            typeof(Control).GetMethod("OnMouseEnter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Get<Panel>(form, "panel3"), new object[] { EventArgs.Empty });
            Assert.Equal(new[] { false, false, true, false, false }, new[] { "tealarrow", "greenarrow", "pukearrow", "redarrow", "blackarrow" }.Select(a => Get<PictureBox>(form, a).Visible));

            Get<ToolStripButton>(form, "toolStripButton2").PerformClick();
            Assert.False(Get<ToolStripButton>(form, "toolStripButton1").Checked);
            Assert.True(Get<ToolStripButton>(form, "toolStripButton2").Checked);
        }
    }
}
