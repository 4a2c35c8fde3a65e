/*
 * A dialog that edits the serial settings of four numbered devices, each kept as one string value,
 * "device1" to "device4", under a current-user registry key. Picking a device loads its stored
 * fields into the boxes, or defaults when the value is missing or malformed. OK writes the boxes
 * back and closes; Cancel closes without writing.
 */
namespace easyRadioCompanion
{
    using System;
    using System.IO.Ports;
    using System.Windows.Forms;

    public partial class rs232_setup : Form
    {
        Microsoft.Win32.RegistryKey settingsKey = null;

        public rs232_setup()
        {
            InitializeComponent();

            // Created before SelectedIndex is set below, because that fires
            // comboBox1_SelectedIndexChanged, which reads this key.
            settingsKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\RENVOVIA\\er_companion\\Settings");
            // Port names come from the system; comboBox2 is editable, so a name not in the list
            // can still be typed.
            comboBox2.Items.AddRange(SerialPort.GetPortNames());
            // Selecting device 1 here loads its saved settings at once.
            comboBox1.SelectedIndex = 0;
        }

        //show the saved settings of the chosen device
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            string[] deviceKeyString;

            // A missing value converts to an empty string, which splits into one field and falls
            // through to the defaults.
            deviceKeyString = Convert.ToString(settingsKey.GetValue("device" + comboBox1.Text)).Split(':');

            // Only exactly five fields are used, e.g. "COM3:9600:8:1:NONE"; any other count shows
            // the defaults.
            if (deviceKeyString.Length == 5)
            {
                comboBox2.Text = deviceKeyString[0];
                comboBox3.SelectedItem = deviceKeyString[1];
                comboBox4.SelectedItem = deviceKeyString[2];
                comboBox5.SelectedItem = deviceKeyString[3];
                comboBox6.SelectedItem = deviceKeyString[4];
            }
            else
            {
                comboBox2.Text = "";
                comboBox3.SelectedItem = "9600";
                comboBox4.SelectedItem = "8";
                comboBox5.SelectedItem = "1";
                comboBox6.SelectedItem = "NONE";
            }
        }

        //save as Port:BAUD:DataBits:StopBits:Handshaking
        private void button1_Click(object sender, EventArgs e)
        {
            // Text rather than SelectedItem is stored, so a typed port name is kept as entered.
            settingsKey.SetValue("device" + comboBox1.Text, comboBox2.Text + ":" + comboBox3.Text + ":" + comboBox4.Text + ":" + comboBox5.Text + ":" + comboBox6.Text);
            Close();
        }

        /// <summary>
        /// The comboBox1 handler is attached here, which is what lets the constructor's
        /// SelectedIndex assignment load device 1.
        /// </summary>
        private void InitializeComponent()
        {
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.comboBox2 = new System.Windows.Forms.ComboBox();
            this.comboBox3 = new System.Windows.Forms.ComboBox();
            this.comboBox4 = new System.Windows.Forms.ComboBox();
            this.comboBox5 = new System.Windows.Forms.ComboBox();
            this.comboBox6 = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.Items.AddRange(new object[] { "1", "2", "3", "4" });
            this.comboBox1.Location = new System.Drawing.Point(110, 12);
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            this.comboBox2.Location = new System.Drawing.Point(110, 39);
            this.comboBox2.Size = new System.Drawing.Size(160, 21);
            this.comboBox3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox3.Items.AddRange(new object[] { "1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200" });
            this.comboBox3.Location = new System.Drawing.Point(110, 66);
            this.comboBox4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox4.Items.AddRange(new object[] { "7", "8" });
            this.comboBox4.Location = new System.Drawing.Point(110, 93);
            this.comboBox5.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox5.Items.AddRange(new object[] { "1", "1.5", "2" });
            this.comboBox5.Location = new System.Drawing.Point(110, 120);
            this.comboBox6.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox6.Items.AddRange(new object[] { "NONE", "HARDWARE (RTS/CTS)", "XON/XOFF" });
            this.comboBox6.Location = new System.Drawing.Point(110, 147);
            this.comboBox6.Size = new System.Drawing.Size(160, 21);
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Text = "Device";
            this.label2.Location = new System.Drawing.Point(12, 42);
            this.label2.Text = "Port";
            this.label3.Location = new System.Drawing.Point(12, 69);
            this.label3.Text = "BAUD";
            this.label4.Location = new System.Drawing.Point(12, 96);
            this.label4.Text = "Data Bits";
            this.label5.Location = new System.Drawing.Point(12, 123);
            this.label5.Text = "Stop Bits";
            this.label6.Location = new System.Drawing.Point(12, 150);
            this.label6.Text = "Handshaking";
            this.button1.Location = new System.Drawing.Point(114, 185);
            this.button1.Text = "OK";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Location = new System.Drawing.Point(195, 185);
            this.button2.Text = "Cancel";
            this.AcceptButton = this.button1;
            this.CancelButton = this.button2;
            this.ClientSize = new System.Drawing.Size(284, 220);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.comboBox1, this.comboBox2, this.comboBox3, this.comboBox4, this.comboBox5, this.comboBox6,
                this.label1, this.label2, this.label3, this.label4, this.label5, this.label6, this.button1, this.button2 });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "RS232 Settings";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.ComboBox comboBox2;
        private System.Windows.Forms.ComboBox comboBox3;
        private System.Windows.Forms.ComboBox comboBox4;
        private System.Windows.Forms.ComboBox comboBox5;
        private System.Windows.Forms.ComboBox comboBox6;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
    }
}
