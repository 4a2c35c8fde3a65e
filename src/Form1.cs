/*
 * Main window of a serial-port tool: it configures one shared SerialPort from colon-separated
 * device entries in the current user's registry, runs a receive terminal, reads a module's version
 * and serial number, and packages and sends firmware files. Form1_Load and the device menu items
 * call SetupPort, which closes, reconfigures and reopens serialPort1, and every other feature
 * writes to or reads from that same port. Firmware moves from a hex file through button33_Click,
 * which writes a six-byte header and an XOR-encoded body to an .erf file. Then button35_Click
 * checks that header and sets encryptedFile, and backgroundWorker2 decodes the body and streams
 * its records. Two BackgroundWorkers keep serial reading and firmware sending off the UI thread
 * and pass text and percentages back through ReportProgress.
 */
namespace easyRadioCompanion
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Diagnostics;

    public partial class Form1 : Form
    {
        /// <summary>
        /// Hovering a panel shows only its own colored arrow. Each MouseEnter handler sets all five
        /// arrow flags, so exactly one stays visible whichever panel was entered before.
        /// </summary>
        private void panel1_MouseEnter(object sender, EventArgs e)
        {
            tealarrow.Visible = true;
            greenarrow.Visible = false;
            pukearrow.Visible = false;
            redarrow.Visible = false;
            blackarrow.Visible = false;
        }

        /// <summary>
        /// Leaving a panel changes nothing, so its arrow stays shown until another panel is
        /// entered.
        /// </summary>
        private void panel1_MouseLeave(object sender, EventArgs e)
        {
        }

        private void panel2_MouseEnter(object sender, EventArgs e)
        {
            tealarrow.Visible = false;
            greenarrow.Visible = true;
            pukearrow.Visible = false;
            redarrow.Visible = false;
            blackarrow.Visible = false;
        }

        private void panel5_MouseEnter(object sender, EventArgs e)
        {
            tealarrow.Visible = false;
            greenarrow.Visible = false;
            pukearrow.Visible = false;
            redarrow.Visible = false;
            blackarrow.Visible = true;
        }

        private void panel3_MouseEnter(object sender, EventArgs e)
        {
            tealarrow.Visible = false;
            greenarrow.Visible = false;
            pukearrow.Visible = true;
            redarrow.Visible = false;
            blackarrow.Visible = false;
        }

        private void panel4_MouseEnter(object sender, EventArgs e)
        {
            tealarrow.Visible = false;
            greenarrow.Visible = false;
            pukearrow.Visible = false;
            redarrow.Visible = true;
            blackarrow.Visible = false;
        }

        private void comboBox6_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void comboBox23_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void comboBox21_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void comboBox15_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void comboBox13_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void comboBox11_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void comboBox19_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void comboBox17_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void comboBox9_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void comboBox25_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void splitContainer1_Panel2_Paint(object sender, PaintEventArgs e)
        {
        }

        /// <summary>
        /// Runs once before the main window appears. It shows a splash, picks default combo
        /// entries, removes unused tabs and hidden controls, and tries to open the port stored as
        /// device1.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            about1 aboutBox = null;

            this.Text = "easyRadio Companion " + "3.14";

            aboutBox = new about1();
            aboutBox.SetVersionText("easyRadio Companion " + "3.14");
            aboutBox.Show();
            // Refresh paints the splash immediately, because no messages are pumped while the
            // thread sleeps below.
            aboutBox.Refresh();

            // Sleep blocks the UI thread, so the splash stays for two seconds before the form
            // continues loading.
            System.Threading.Thread.Sleep(2000);
            aboutBox.Close();

            // Each index must exist in that combo's item list, or the SelectedIndex setter throws
            // ArgumentOutOfRangeException.
            comboBox1.SelectedIndex = 3;
            comboBox2.SelectedIndex = 0;
            comboBox3.SelectedIndex = 0;

            comboBox4.SelectedIndex = 0;
            comboBox5.SelectedIndex = 0;

            // Disposing a tab page also removes it from its TabControl, so the page disappears
            // from the window; the null check skips a page that does not exist.
            if (tabPage2 != null)
            {
                tabPage2.Dispose();
            }
            // Any failure while applying device1 at start-up is swallowed, including a non-numeric
            // field in the registry entry, so the form still loads with no port open.
            try
            {
                SetupPort("device1");
            }
            catch (Exception)
            {
            }

            #region visibleOff
            richTextBox9.Visible = false;
            button21.Visible = false;
            button22.Visible = false;
            button24.Visible = false;
            button34.Visible = false;
            checkBox5.Visible = false;
            checkBox6.Visible = false;
            textBox36.Visible = false;
            panel6.Visible = false;
            richTextBox7.Visible = false;
            // button23 starts disabled; button35_Click enables it only after an .erf header passes
            // its checks.
            button23.Enabled = false;
            // richTextBox9 was hidden a few lines earlier; this later assignment wins and leaves
            // it visible.
            richTextBox9.Visible = true;
            button42.Visible = false;
            #endregion
            if (tabPage4 != null)
            {
                tabPage4.Dispose();
            }
            if (tabPage8 != null)
            {
                tabPage8.Dispose();
            }
            if (tabPage6 != null)
            {
                tabPage6.Dispose();
            }
            checkBox8.Visible = false;
        }

        private void toolStripSplitButton1_ButtonClick(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Compares count signed bytes at two pointers and returns true only when all of them
        /// match. A count of zero returns false rather than true. Both buffers must hold at least
        /// count bytes.
        /// </summary>
        private unsafe bool charcmpn(sbyte* first, sbyte* second, int count)
        {
            if (count == 0)
            {
                return false;
            }

            for (int i = 0; i < count; i++)
            {
                if (*(first + i) != *(second + i))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Scrolling to the caret after each change keeps the newest module output in view.
        /// </summary>
        private void richTextBox1_TextChanged(object sender, EventArgs e)
        {
            richTextBox1.ScrollToCaret();
        }

        private void toolStripDropDownButton1_Click(object sender, EventArgs e)
        {

        }

        private void rS232SettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            rs232_setup set = null;

            set = new rs232_setup();
            set.ShowDialog();

        }

        /// <summary>
        /// Dims the window slightly while a mouse button is held on it; Form1_MouseUp restores full
        /// opacity.
        /// </summary>
        private void Form1_MouseDown(object sender, MouseEventArgs e)
        {
            this.Opacity = 0.95;
        }

        private void Form1_MouseUp(object sender, MouseEventArgs e)
        {
            this.Opacity = 1.0;
        }

        /// <summary>
        /// The four device items act as a radio group: each handler checks its own item, clears the
        /// other three, and then reconfigures the port from the registry value named device1 to
        /// device4.
        /// </summary>
        private void device1ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            toolStripMenuItem9.Checked = true;
            toolStripMenuItem10.Checked = false;
            toolStripMenuItem11.Checked = false;
            toolStripMenuItem12.Checked = false;
            SetupPort("device1");
        }

        private void device2ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            toolStripMenuItem9.Checked = false;
            toolStripMenuItem10.Checked = true;
            toolStripMenuItem11.Checked = false;
            toolStripMenuItem12.Checked = false;

            SetupPort("device2");
        }

        private void device3ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            toolStripMenuItem9.Checked = false;
            toolStripMenuItem10.Checked = false;
            toolStripMenuItem11.Checked = true;
            toolStripMenuItem12.Checked = false;

            SetupPort("device3");

        }

        private void device4ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            toolStripMenuItem9.Checked = false;
            toolStripMenuItem10.Checked = false;
            toolStripMenuItem11.Checked = false;
            toolStripMenuItem12.Checked = true;

            SetupPort("device4");

        }

        /// <summary>
        /// Rebuilds the four device tooltips each time the pointer reaches the Select Device menu,
        /// reading device1 to device4 from the settings key. CreateSubKey opens the key or creates
        /// it when it is absent, so the reads below have a key even on first run.
        /// </summary>
        private void selectDeviceToolStripMenuItem_MouseEnter(object sender, EventArgs e)
        {
            string deviceStringTemp;
            string[] deviceKeyString;
            Microsoft.Win32.RegistryKey settingsKey = null;

            deviceStringTemp = null;
            deviceKeyString = null;

            settingsKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\RENVOVIA\\er_companion\\Settings");

            for (int i = 0; i < 4; i++)
            {
                //Retrieve device string from registry
                try
                {
                    // A missing value comes back as null, and Convert.ToString turns it into an
                    // empty string; that splits into a single field, so that item's tooltip stays
                    // as it was.
                    deviceStringTemp = Convert.ToString(settingsKey.GetValue("device" + Convert.ToString(i + 1)));
                }
                catch (Exception err)
                {
                    //if error in registry retrieval, use an empty string
                    deviceStringTemp = "";
                }

                //split key into five individual strings
                deviceKeyString = deviceStringTemp.Split(':');

                //if the key was sucessfully split into five separate strings continue
                if (deviceKeyString.Length == 5)
                {
                    //tool tip string constructed into five lines
                    deviceStringTemp = "Port:\t\t" + deviceKeyString[0] + "\nBAUD:\t\t"
                        + deviceKeyString[1] + "\nData Bits:\t" + deviceKeyString[2] + "\nStop Bits:\t"
                        + deviceKeyString[3] + "\nHandshaking:\t" + deviceKeyString[4];

                    //Assign tool tip to correct device
                    switch (i)
                    {
                        // The loop index is zero-based, so case 0 is device1 on
                        // toolStripMenuItem9. For the value "COM3:9600:8:1:NONE" the tooltip reads
                        // Port COM3, BAUD 9600, Data Bits 8, Stop Bits 1 and Handshaking NONE on
                        // five lines.
                        case 0:
                            {
                                toolStripMenuItem9.ToolTipText = deviceStringTemp;
                            }
                            break;

                        case 1:
                            {
                                toolStripMenuItem10.ToolTipText = deviceStringTemp;
                            }
                            break;

                        case 2:
                            {
                                toolStripMenuItem11.ToolTipText = deviceStringTemp;
                            }
                            break;

                        case 3:
                            {
                                toolStripMenuItem12.ToolTipText = deviceStringTemp;
                            }
                            break;
                    }
                }



            }
            // One key handle serves all four reads, so it is closed once after the loop.
            settingsKey.Close();




        }




        /// <summary>
        /// Reads the registry value named by device, expected as five colon-separated fields (port,
        /// baud, data bits, stop bits, handshake), applies them to serialPort1, opens the port and
        /// reports the connection in the status bar. If the settings key is absent, OpenSubKey
        /// returns null and GetValue throws; the catch turns that into an early return with the
        /// port untouched. A value that does not split into exactly five fields is ignored in the
        /// same way.
        /// </summary>
        private void SetupPort(string device)
        {



            string[] deviceKeyString;

            string deviceString;

            Microsoft.Win32.RegistryKey settingsKey = null;

            deviceString = null;
            deviceKeyString = null;

            settingsKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\RENVOVIA\\er_companion\\Settings", true);

            //retrieve device string from registry
            try
            {
                deviceString = Convert.ToString(settingsKey.GetValue(device));
            }
            catch (Exception err)
            {
                //if error in registry retrieval, leave the port unchanged
                deviceString = "";
                return;
            }
            settingsKey.Close();


            // For "COM3:9600:8:1:NONE" this gives the fields COM3, 9600, 8, 1 and NONE; the status
            // bar then shows "Connected to:  device1    (COM3 9600 8N1)", where the N is literal
            // text.
            deviceKeyString = deviceString.Split(':');

            //if the key was sucessfully split into five separate strings continue
            if (deviceKeyString.Length == 5)
            {
                // SerialPort refuses a new PortName while open, so the port is closed first. A
                // later failure therefore leaves it closed rather than still running on the old
                // settings.
                if (serialPort1.IsOpen)
                {
                    serialPort1.Close();
                }

                //Set up port for rs232 communications                
                serialPort1.PortName = deviceKeyString[0];
                // Convert.ToInt32 and Convert.ToInt16 throw FormatException on non-numeric fields.
                // Nothing in this method catches them, so they reach the caller.
                serialPort1.BaudRate = Convert.ToInt32(deviceKeyString[1]);
                serialPort1.DataBits = Convert.ToInt16(deviceKeyString[2]);






                // Stop bits are matched against exact strings. A value matching none of 1, 1.5 or
                // 2 leaves StopBits as the previous configuration set it.
                if (deviceKeyString[3] == "1")
                {
                    serialPort1.StopBits = System.IO.Ports.StopBits.One;
                }
                if (deviceKeyString[3] == "1.5")
                {
                    serialPort1.StopBits = System.IO.Ports.StopBits.OnePointFive;
                }
                if (deviceKeyString[3] == "2")
                {
                    serialPort1.StopBits = System.IO.Ports.StopBits.Two;
                }

                // Handshake matching is case-sensitive and must equal the full text, so "none" or
                // "RTS/CTS" alone leave Handshake unchanged.
                if (deviceKeyString[4] == "NONE")
                {
                    serialPort1.Handshake = System.IO.Ports.Handshake.None;
                }
                if (deviceKeyString[4] == "HARDWARE (RTS/CTS)")
                {
                    serialPort1.Handshake = System.IO.Ports.Handshake.RequestToSend;
                }
                if (deviceKeyString[4] == "XON/XOFF")
                {
                    serialPort1.Handshake = System.IO.Ports.Handshake.XOnXOff;
                }

                //open the port, if a problem exists warn user
                try
                {
                    // Open throws when the port name does not exist or is in use. The message is
                    // shown and the status text is cleared, so the bar does not claim a
                    // connection.
                    serialPort1.Open();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    toolStripStatusLabel3.Text = "";
                    return;
                }


                //Update the status bar in the main window
                toolStripStatusLabel3.Text = "Connected to:  " + device + "    (" + deviceKeyString[0] + " " + deviceKeyString[1] + " " + deviceKeyString[2] + "N" + deviceKeyString[3] + ")";


            }




        }



        #region unused rs232 data handlers
        private void statusStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

        }

        static int CTS_State = 0;

        private void serialPort1_PinChanged(object sender, System.IO.Ports.SerialPinChangedEventArgs e)
        {
        }

        //Receive data via serial port
        private void serialPort1_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
        }




        #endregion

        /// <summary>
        /// Entering the terminal tab starts the background receive loop, and tabPage3_Leave stops
        /// it. The previous run must have ended, because RunWorkerAsync throws
        /// InvalidOperationException while the worker is busy.
        /// </summary>
        private void tabPage3_Enter(object sender, EventArgs e)
        {
            backgroundWorker1.RunWorkerAsync(richTextBox3);
        }

        /// <summary>
        /// Sends textBox12's text through a new er_module bound to the shared serialPort1;
        /// timer1_Tick repeats the same call.
        /// </summary>
        private void button8_Click(object sender, EventArgs e)
        {
            er_module.er_module tx = new er_module.er_module();
            tx.Port = serialPort1;
            tx.Transmit(textBox12.Text);
        }

        //Receive data via serial port until the terminal is left
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // Polls every 50 ms until tabPage3_Leave requests cancellation, so a stop is noticed
            // within about one sleep. ReportProgress hands each chunk to the UI thread, so this
            // loop never touches a control itself.
            while (!backgroundWorker1.CancellationPending)
            {
                if (serialPort1.IsOpen && serialPort1.BytesToRead > 0)
                {
                    // ReadExisting returns whatever is buffered, so a single chunk can hold part
                    // of a line or several lines.
                    backgroundWorker1.ReportProgress(0, serialPort1.ReadExisting());
                }
                System.Threading.Thread.Sleep(50);
            }
        }

        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread and appends each chunk exactly as received, adding no line
            // breaks of its own.
            richTextBox3.AppendText(e.UserState.ToString());
        }

        private void richTextBox3_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            richTextBox3.Clear();
        }

        /// <summary>
        /// CancelAsync only sets CancellationPending; the receive loop exits at its next check.
        /// </summary>
        private void tabPage3_Leave(object sender, EventArgs e)
        {
            backgroundWorker1.CancelAsync();
        }

        /// <summary>
        /// Reads the module's version string and serial number over serialPort1 through er_module,
        /// showing the raw exchange in richTextBox1 and the results in richTextBox2. It then looks
        /// the serial number up in the module table to add the manufacture date.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            er_module.er_module tx = null;
            my_SQL.my_SQL mysqltx = null;

            richTextBox2.BackColor = Color.White;
            tx = new er_module.er_module();
            tx.Port = serialPort1;
            tx.WriteToBox(richTextBox1);

            richTextBox2.Text = "Module Version:\t" + tx.ModuleString + "\n";

            richTextBox2.Text += "Serial Number:\t" + tx.SerialNumber + "\n";

            // Any failure to connect or query lands in the catch below; by then the version and
            // serial lines are already in richTextBox2.
            try
            {
                mysqltx = new my_SQL.my_SQL("db.vendor.example", "3307", "root", "<DB_PASSWORD>", "er_programmer");


                // DATE_FORMAT with '%W %D %M %Y' returns the weekday name, the day with its
                // English suffix, the month name and the four-digit year as one string aliased
                // Date. The filter compares ModuleID with the numeric serial.
                mysqltx.Query("DATE_FORMAT(DateManufactured,'%W %D %M %Y')as 'Date'", "module", "ModuleID = " + Convert.ToString(tx.intSerialNumber), "");

                // A serial number with no row in the table yields zero rows, and the date is
                // reported as Unknown.
                if (mysqltx.RowCount != 0)
                {
                    richTextBox2.Text += "Date Manufactured:\t" + mysqltx.GetValue(0, 0) + "\n";
                }
                else
                {
                    richTextBox2.Text += "Date Manufactured:\t" + "Unknown";
                }


            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

        }

        private void richTextBox2_DoubleClick(object sender, EventArgs e)
        {

        }



        private void tabPage2_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Lets the user pick a file and copies it line by line into richTextBox4, replacing
        /// earlier contents. ReadLine splits on CRLF or LF, and each line is re-added with a single
        /// newline. The reader and both allocated buffers are released in the finally block
        /// whatever happens while reading.
        /// </summary>
        private unsafe void button19_Click(object sender, EventArgs e)
        {
            StreamReader reader = null;
            Stream fs = null;

            string sData = null;

            byte* footer = null;
            byte* ptBlock = null;


            int footerOffset = 0;
            int ptBlockCount = 0;



            openFileDialog1.ShowDialog();
            // FileName stays empty until a file has been chosen, so cancelling the very first
            // dialog skips the load.
            if (openFileDialog1.FileName.Length != 0)
            {
                fs = openFileDialog1.OpenFile();
                reader = new StreamReader(fs);



                ptBlock = (byte*)Module1.@new((uint)fs.Length);


                footer = (byte*)Module1.@new(60);


                footerOffset = 0;
                ptBlockCount = 0;

                richTextBox4.Clear();

                try
                {
                    // The do-while reads the first line before testing EndOfStream. An exception
                    // while reading is swallowed, leaving the text appended so far.
                    do
                    {
                        sData = reader.ReadLine();

                        richTextBox4.AppendText(sData);
                        richTextBox4.AppendText("\n");
                    }
                    while (!reader.EndOfStream);
                }

                catch (Exception err)
                {

                }
                finally
                {
                    // Closing the reader also closes the stream returned by OpenFile.
                    reader.Close();
                    Marshal.FreeHGlobal((IntPtr)ptBlock);
                    Marshal.FreeHGlobal((IntPtr)footer);
                }



            }


        }

        /// <summary>
        /// The two toolbar buttons are mutually exclusive: clicking one checks it and unchecks the
        /// other.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            toolStripButton1.Checked = true;
            toolStripButton2.Checked = false;
        }

        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            toolStripButton2.Checked = true;
            toolStripButton1.Checked = false;

        }

        /// <summary>
        /// While checkBox3 is ticked, each tick resends textBox12's text, the same transmission as
        /// button8_Click.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            er_module.er_module tx = null;

            tx = new er_module.er_module();
            tx.Port = serialPort1;
            tx.Transmit(textBox12.Text);
        }

        private void checkBox3_CheckedChanged(object sender, EventArgs e)
        {
            timer1.Enabled = checkBox3.Checked;
        }

        /// <summary>
        /// Leaving the terminal tab stops periodic sending and unticks checkBox3, so the timer does
        /// not resume on return. Unticking also fires checkBox3_CheckedChanged, which disables
        /// timer1 again.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabControl1.SelectedTab.Name != "tabPage3")
            {
                timer1.Enabled = false;
                checkBox3.Checked = false;
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            about1 about_1 = null;

            about_1 = new about1();
            about_1.SetVersionText("easyRadio Companion " + "3.14");
            about_1.ShowDialog();
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Returns the first channel frequency in hertz for a model index: 0 gives 433.1e6 and 1
        /// gives 869.7e6. Any other index matches no case and returns 0.
        /// </summary>
        double GetFirstChannelFreq(int Index, String Spacing)
        {
            double ReturnFreq = 0;



            switch (Index)
            {
                case 0://ER400
                    ReturnFreq = 433.1e6; //Frequency in Hz = 4.331E+08
                    break;

                case 1://ER900
                    ReturnFreq = 869.7e6;  //Frequency in Hz = 8.697E+08
                    break;


            }


            return (ReturnFreq);
        }

        /// <summary>
        /// Accepts either a spacing in hertz or a list index 0 to 7 as text, and returns the
        /// spacing in kHz, except that index 7 returns 2 for 2 MHz. The text is parsed as a double
        /// in the current culture and truncated: "12500" and "0" both give 12, and "25000.9" gives
        /// 25. 500 kHz and 2 MHz are reachable only by index. Unmatched values return 0, and
        /// non-numeric text throws FormatException.
        /// </summary>
        int GetChannelSpacingIndex(String Spacing)
        {

            int ReturnValue = 0;

            switch ((int)Convert.ToDouble(Spacing))
            {
                case 12500:
                case 0: //12.5KHz
                    ReturnValue = 12;
                    break;

                case 25000:
                case 1: //25KHz
                    ReturnValue = 25;
                    break;

                case 50000:
                case 2: //50KHz
                    ReturnValue = 50;
                    break;

                case 100000:
                case 3: //100KHz
                    ReturnValue = 100;
                    break;

                case 150000:
                case 4: //150KHz
                    ReturnValue = 150;
                    break;

                case 200000:
                case 5: //200KHz
                    ReturnValue = 200;
                    break;

                case 6: //500KHz
                    ReturnValue = 500;
                    break;

                case 7: //2MHz
                    ReturnValue = 2;
                    break;

            }

            return (ReturnValue);
        }

        private void label29_Click(object sender, EventArgs e)
        {

        }

        private void textBox19_TextChanged(object sender, EventArgs e)
        {

        }

        private void tabPage5_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Choosing a plain hex file here makes backgroundWorker2_DoWork send its bytes without
        /// skipping a header or decoding.
        /// </summary>
        private void button21_Click(object sender, EventArgs e)
        {


            openFileDialog2.FileName = "";
            // Set filter options and filter index.
            openFileDialog2.Title = "Load Hex File";
            openFileDialog2.Filter = "Intel Hex files (*.hex)|*.hex";
            openFileDialog2.FilterIndex = 0;

            // Call the ShowDialog method to show the dialog box.
            if (DialogResult.OK == openFileDialog2.ShowDialog())
            {
                textBox35.Text = openFileDialog2.FileName;
            }

            // encryptedFile is cleared even when the dialog is cancelled, while textBox35 keeps
            // its previous path.
            encryptedFile = false;


        }

        private void button22_Click(object sender, EventArgs e)
        {

            openFileDialog2.FileName = "";
            // Set filter options and filter index.
            openFileDialog2.Title = "Load EEPROM File";
            openFileDialog2.Filter = "EEPROM files (*.eep)|*.eep";
            openFileDialog2.FilterIndex = 0;

            // Call the ShowDialog method to show the dialog box.
            if (DialogResult.OK == openFileDialog2.ShowDialog())
            {
                textBox36.Text = openFileDialog2.FileName;
            }

        }

        /// <summary>
        /// Copies count bytes from unmanaged memory into the managed array. The array must have at
        /// least count elements, or indexing throws IndexOutOfRangeException; the pointer side has
        /// no bounds check.
        /// </summary>
        private unsafe void Convert2ManagedArray(byte[] to, byte* from, int count)
        {
            for (int i = 0; i < count; i++)
            {
                to[i] = *(from + i);
            }
        }




        /// <summary>
        /// Decodes backgroundWorker2's progress codes on the UI thread: 0 and 1 append text to
        /// richTextBox7, 2 carries an int percentage, 3 is ignored and 4 replaces label59's text.
        /// backgroundWorker2_DoWork sends codes 0, 2 and 4.
        /// </summary>
        private void backgroundWorker2_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            switch (e.ProgressPercentage)
            {
                case 0:
                    richTextBox7.AppendText(e.UserState.ToString());
                    break;

                case 1:
                    try
                    {
                        richTextBox7.AppendText(e.UserState.ToString());
                    }

                    catch
                    {
                    }
                    break;

                case 2:
                    // UserState is unboxed straight to int, so code 2 must carry a boxed int; the
                    // value -1 updates neither the bar nor the label.
                    int tempValue = (int)(e.UserState);

                    if (tempValue == -1)
                    {
                        break;
                    }



                    // A value above 100 is kept off the progress bar, whose Value setter throws
                    // outside its Minimum to Maximum range, but the label still shows it.
                    if (tempValue <= 100)
                    {
                        progressBar1.Value = tempValue;
                    }

                    label59.Text = ("Firmware Update " + tempValue.ToString() + "% Completed");
                    break;
                case 3:
                    break;

                case 4:
                    label59.Text = e.UserState.ToString();
                    break;
            }

        }
        private void button24_Click(object sender, EventArgs e)
        {
        }

        private void textBox37_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Parses a zero-terminated hex string into *result, walking from the last character to the
        /// first and multiplying each digit by a place value that grows by 16. A string longer than
        /// 8 characters, the most a uint holds, returns 2 and leaves *result unchanged. An empty
        /// string returns 1 and also leaves it unchanged; any other string rebuilds it from 0 and
        /// returns 1. For "1F": 'F' adds 15 times 1, then '1' adds 1 times 16, giving 31.
        /// </summary>
        private unsafe int xtoi(sbyte* xs, uint* result)
        {

            int firstDigit, retval, lastDigit;

            uint hexlen = Module1.strlen(xs);
            int i;

            if (hexlen > 0)
            {
                if (hexlen > 8)
                    return (2);
                else
                {
                    *result = 0;      //  result of 0
                    retval = 1;


                    lastDigit = (int)(hexlen) - 1;


                    for (i = (lastDigit); i >= 0; i--)
                    {

                        // Lower case is tested first because its codes lie above 'A'. A character
                        // at or above 'a' maps to 10 and up, one at or above 'A' likewise, and
                        // anything lower is taken as a decimal digit.
                        if (*(xs + i) >= 'a')
                            firstDigit = ((*(xs + i) - 'a') + 0xA);
                        //a 
                        else if (*(xs + i) >= 'A')
                            firstDigit = ((*(xs + i) - 'A') + 0xA);
                        // A
                        else
                            firstDigit = (*(xs + i) - '0');
                        //0 

                        *result = (uint)((*result) + (firstDigit * retval));

                        retval = retval * 0x10;  //16

                    }
                }
                // end else    
            }
            //end if

            return (1);

        }

        private void checkBox6_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void richTextBox6_TextChanged(object sender, EventArgs e)
        {

        }

        private void richTextBox6_DoubleClick(object sender, EventArgs e)
        {
            richTextBox6.Clear();

        }

        /// <summary>
        /// Sends a 36-character test string one character at a time with 20 ms pauses, then ten
        /// digits in one write. This holds the UI thread for at least 720 ms.
        /// </summary>
        private void button32_Click(object sender, EventArgs e)
        {
            String test;
            test = "abcdefghijklmnopqrstuvwxyz123456789#";


            for (int i = 0; i < test.Length; i++)
            {
                System.Threading.Thread.Sleep(20);

                serialPort1.Write(test.Substring(i, 1));

            }
            test = "0123456789";
            serialPort1.Write(test);

        }

        /// <summary>
        /// XORs a byte with the low seven bits of its position, so the key repeats every 128 bytes
        /// and applying it twice restores the byte. The same call therefore encodes in
        /// button33_Click and decodes in backgroundWorker2_DoWork. Example: byte 0x3A at position
        /// 130 uses key 130 &amp; 0x7F = 2 and becomes 0x38.
        /// </summary>
        private sbyte hexEncryption(sbyte byte1, int number, bool enc)
        {
            return (sbyte)(byte1 ^ (number & 0x7F));
        }


        /// <summary>
        /// Packs the hex file named in textBox35 into a firmware file beside it, with the extension
        /// replaced by erf. The output starts with a six-byte header: model index, three version
        /// numbers from numericUpDown1 to numericUpDown3, a power timeout of 11 and a power-save
        /// flag. That is the layout button35_Click reads and the headerLength
        /// backgroundWorker2_DoWork skips. Each following byte is the hex byte passed through
        /// hexEncryption with its position counted from the start of the body.
        /// </summary>
        private unsafe void button33_Click(object sender, EventArgs e)
        {

            Stream fs_erf;
            int i;
            string temp;

            Stream fs_flash = null;
            int length;
            sbyte* tempchars;
            string[] words;


            temp = null;
            fs_erf = null;
            tempchars = null;
            int counter;

            bool encrypt = true;

            if (textBox35.TextLength > 0)
            {
                fs_flash = new FileStream(textBox35.Text, FileMode.Open);

                // The buffer holds one byte more than the file, so a terminating zero can follow
                // the last byte; the copy loop writes that zero after each byte it reads.
                length = (int)fs_flash.Length + 1;

                tempchars = (sbyte*)Module1.@new((uint)length);

                for (i = 0; i < fs_flash.Length; i++)
                {
                    *(tempchars + i) = (sbyte)fs_flash.ReadByte();
                    *(tempchars + (i + 1)) = (sbyte)'\0';
                }
                fs_flash.Close();

                // The path is split on every dot and all parts but the last are rejoined, so
                // "C:\fw\app.v2.hex" becomes "C:\fw\app.v2.erf". A path with no dot produces just
                // "erf".
                words = textBox35.Text.Split('.');

                counter = 0;

                while (counter < (words.Length - 1))
                {
                    temp += words[counter] + ".";
                    counter++;
                }
                temp += "erf";
                // FileMode.Create overwrites an existing .erf file of the same name.
                fs_erf = new FileStream(temp, FileMode.Create);

                //Write Model type tag
                fs_erf.WriteByte((byte)(comboBox33.SelectedIndex));

                // Each version number is written as a single byte.
                fs_erf.WriteByte((byte)numericUpDown1.Value);

                fs_erf.WriteByte((byte)numericUpDown2.Value);

                fs_erf.WriteByte((byte)numericUpDown3.Value);

                // 11 is also the largest timeout value button35_Click accepts.
                fs_erf.WriteByte(11); //Powersave time out

                if (checkBox7.Checked == true)
                {
                    fs_erf.WriteByte(1);// enable powersave
                }
                else
                {
                    fs_erf.WriteByte(0); //disable power save
                }





                //Encrypt hex file
                for (i = 0; i < (length - 1); i++)
                {
                    // The loop covers the file's own length and excludes the extra terminating
                    // byte; position i starts at 0 for the first body byte.
                    fs_erf.WriteByte((byte)hexEncryption(*(tempchars + i), i, encrypt));
                }
                Marshal.FreeHGlobal((IntPtr)tempchars);



                //Write file
                fs_erf.Close();


            }



        }

        /// <summary>
        /// Reads the .erf file at a path fixed in the code into memory. It writes every byte,
        /// header included, through hexEncryption keyed by its position from the start of the file,
        /// to a second fixed path.
        /// </summary>
        private unsafe void button34_Click(object sender, EventArgs e)
        {

            int i;

            Stream fs_erf = null;
            Stream fs_out = null;
            sbyte* tempchars;
            int length;
            string temp = null;



            tempchars = null;

            bool decrypt = true;





            temp = "C:\\test.erf";

            fs_erf = new FileStream(temp, FileMode.Open);

            // The buffer has one extra byte for the terminating zero that the copy loop writes
            // after each byte.
            length = (int)(fs_erf.Length + 1);

            tempchars = (sbyte*)Module1.@new((uint)length);


            for (i = 0; i < fs_erf.Length; i++)
            {
                *(tempchars + i) = (sbyte)fs_erf.ReadByte();
                *(tempchars + (i + 1)) = (sbyte)'\0';
            }


            fs_erf.Close();

            fs_out = new FileStream("c:\\back2hex.hex", FileMode.Create);


            for (i = 0; i < (length - 1); i++)
            {
                fs_out.WriteByte((byte)hexEncryption(*(tempchars + i), i, decrypt));
            }
            Marshal.FreeHGlobal((IntPtr)tempchars);

            fs_out.Close();


        }

        /// <summary>
        /// Opens an .erf file and checks its header. When the header is valid, it shows the model
        /// and version, sets encryptedFile and enables the update button. The first byte must be a
        /// model index from 0 to 3, and the fifth byte, the power timeout, must be at most 11; any
        /// other value marks the file bad and disables button23.
        /// </summary>
        private void button35_Click(object sender, EventArgs e)
        {
            Stream fs_erf;
            String temp = null;

            string fileOutput;

            fs_erf = null;

            fileOutput = null;

            openFileDialog2.FileName = "";
            // Set filter options and filter index.
            openFileDialog2.Title = "Load Firmware File File";
            openFileDialog2.Filter = "easyRadio firmware files (*.erf)|*.erf";
            openFileDialog2.FilterIndex = 0;




            // Call the ShowDialog method to show the dialog box.
            if (DialogResult.OK == openFileDialog2.ShowDialog())
            {
                // textBox35 is set before validation, so a rejected file still leaves its path
                // there, but button23 stays disabled.
                textBox35.Text = openFileDialog2.FileName;


                fs_erf = new FileStream(textBox35.Text, FileMode.Open, FileAccess.Read);

                byte tempbyte;

                tempbyte = (byte)fs_erf.ReadByte(); //read model tag

                switch (tempbyte)
                {
                    case 0:
                        temp = "ER400TRS-03";
                        break;

                    case 1:
                        temp = "ER400TS-03";
                        break;

                    case 2:
                        temp = "ER900TRS-03";
                        break;

                    case 3:
                        temp = "ER900TS-03";
                        break;

                    default: //ERROR
                        label60.Text = "Bad Firmware File";
                        button23.Enabled = false;
                        fs_erf.Close();
                        return;


                }

                fileOutput = "Firmware file: " + temp;

                // ReadByte returns an int, so the bytes 1, 4 and 7 give " V1.4.7". A file that
                // ends early returns -1, which is shown as it is.
                int major = fs_erf.ReadByte();
                fileOutput = fileOutput + " V" + major.ToString();

                int minor = fs_erf.ReadByte();
                fileOutput = fileOutput + "." + minor.ToString();

                int edit = fs_erf.ReadByte();
                fileOutput = fileOutput + "." + edit.ToString();

                // Position 4 is the power timeout. Position 5, the power-save flag, is not read
                // here; backgroundWorker2_DoWork skips it with the rest of the header.
                tempbyte = (byte)fs_erf.ReadByte(); //PowerTimeout

                if (tempbyte > 11)
                {
                    MessageBox.Show("This firmware need a later version of easyRadio Companion software to flash the radio modules.\nPlease install it and try again.\nthe latest version can be downloaded at http://www.vendor.example", "Firmware Read Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    label60.Text = "Bad Firmware File";
                    button23.Enabled = false;
                    fs_erf.Close();
                    return;

                }

                label60.Text = fileOutput; //Update identification string

                // encryptedFile tells backgroundWorker2_DoWork to skip the six header bytes and
                // decode the body before sending.
                encryptedFile = true;
                fs_erf.Close();
                button23.Enabled = true;


            }

        }

        private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void toolStripStatusLabel4_Click(object sender, EventArgs e)
        {

        }

        private void richTextBox3_TextChanged(object sender, EventArgs e)
        {

        }

        private void button23_Click(object sender, EventArgs e)
        {
            // Disabling the button stops a second RunWorkerAsync while the worker is busy, which
            // would throw; backgroundWorker2_RunWorkerCompleted enables it again.
            button23.Enabled = false;
            backgroundWorker2.RunWorkerAsync(textBox35.Text);
        }

        //Send the firmware to the module one hex record at a time
        private void backgroundWorker2_DoWork(object sender, DoWorkEventArgs e)
        {
            byte[] fileBytes;
            string[] records;
            int headerLength = 0;

            // The whole file is read at once from the path captured when the button was clicked.
            // encryptedFile is read on this worker thread with whatever value it has at that
            // moment.
            fileBytes = File.ReadAllBytes((string)e.Argument);

            if (encryptedFile == true)
            {
                // Six bytes matches the header written by button33_Click and checked by
                // button35_Click.
                headerLength = 6; //model, version, power timeout and power save

                for (int i = headerLength; i < fileBytes.Length; i++)
                {
                    // Subtracting headerLength restarts the position at 0 for the first body byte.
                    // This matches the positions button33_Click used when encoding, so the XOR
                    // cancels.
                    fileBytes[i] = (byte)hexEncryption((sbyte)fileBytes[i], i - headerLength, true);
                }
            }

            // Splitting on both CR and LF with empty entries removed turns CRLF, LF or blank lines
            // into a list of non-empty records, and each record is resent with CRLF.
            records = System.Text.Encoding.ASCII.GetString(fileBytes, headerLength, fileBytes.Length - headerLength).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            backgroundWorker2.ReportProgress(4, "Firmware Update Started");

            for (int i = 0; i < records.Length; i++)
            {
                // The write runs on the worker thread, and the spin on BytesToWrite holds back the
                // next record until the port's output buffer is empty.
                serialPort1.Write(records[i] + "\r\n");
                while (serialPort1.BytesToWrite != 0) ;

                backgroundWorker2.ReportProgress(0, records[i] + "\n");
                // The percentage uses integer division: with 250 records, record 1 reports 0 and
                // record 250 reports 100; with 3 records the steps are 33, 66 and 100.
                backgroundWorker2.ReportProgress(2, (i + 1) * 100 / records.Length);
            }

            backgroundWorker2.ReportProgress(4, "Firmware Update Finished");
        }

        private void backgroundWorker2_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after DoWork returns or throws, so the button comes back after
            // a failed transfer as well.
            button23.Enabled = true;

        }

        private void richTextBox9_TextChanged(object sender, EventArgs e)
        {
        }

        private void richTextBox9_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            // Hands the clicked link text to the shell, which opens it with the default handler.
            Process.Start(e.LinkText);

        }

        private void textBox38_TextChanged(object sender, EventArgs e)
        {

        }

        private void textBox38_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
        }

        /// <summary>
        /// Exactly one of the two numeric inputs is enabled, following the state of radioButton1.
        /// </summary>
        private void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButton1.Checked)
            {
                numericUpDown4.Enabled = true;
                numericUpDown5.Enabled = false;
            }
            else
            {
                numericUpDown4.Enabled = false;
                numericUpDown5.Enabled = true;

            }

        }

        private void dataGridView1_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {

        }

        /// <summary>
        /// Sends 1000 numbered lines and waits for each to drain before the next. It does this on
        /// the UI thread, so the window does not respond until all lines are sent.
        /// </summary>
        private void button43_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < 1000; i++)
            {
                serialPort1.Write("<Enter Your Text Here the Click Send> " + i + "\r\n");
                while (serialPort1.BytesToWrite != 0) ;
            }


        }

        /// <summary>
        /// When called through Dispose(), DisposeComponents runs first, and base.Dispose sits in
        /// finally so the form is still released if DisposeComponents throws. The finalizer path
        /// skips DisposeComponents.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    DisposeComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

    }
}
