/*
 * Talks to a module over a SerialPort that the caller assigns and opens. Each query clears pending
 * input, writes the command and reads one reply line within a second. Both directions are echoed
 * to an optional RichTextBox. The last serial number read is cached for intSerialNumber.
 */
namespace er_module
{
    using System;
    using System.IO.Ports;
    using System.Windows.Forms;

    public class er_module
    {
        //module queries, in the modules' command form
        public const string VersionQuery = "ER_CMD#V?";
        public const string SerialNumberQuery = "ER_CMD#S?";

        public SerialPort Port;

        private RichTextBox box;
        private string serialNumber;

        //keep a box into which all traffic is appended
        public void WriteToBox(RichTextBox richTextBox)
        {
            box = richTextBox;
        }

        public void Transmit(string text)
        {
            Port.Write(text);
            ShowTraffic("TX: " + text + "\n");
        }

        public string ModuleString
        {
            get { return Ask(VersionQuery); }
        }

        public string SerialNumber
        {
            get
            {
                // Caches the reply so intSerialNumber can reuse it without another query.
                serialNumber = Ask(SerialNumberQuery);
                return serialNumber;
            }
        }

        public uint intSerialNumber
        {
            // Queries only when no serial number has been read yet; an empty reply from a silent
            // module makes Convert.ToUInt32 throw FormatException.
            get { return Convert.ToUInt32(serialNumber ?? SerialNumber); }
        }

        //send a query and read the reply line, empty if the module is silent
        private string Ask(string query)
        {
            string reply = "";

            // Drops bytes already waiting so an earlier unsolicited line is not taken as this
            // reply.
            Port.DiscardInBuffer();
            Transmit(query);
            Port.ReadTimeout = 1000;
            try
            {
                // ReadLine stops at the port's NewLine; Trim strips any trailing carriage return
                // and spaces.
                reply = Port.ReadLine().Trim();
            }
            catch (TimeoutException)
            {
            }
            ShowTraffic("RX: " + reply + "\n");
            return reply;
        }

        private void ShowTraffic(string text)
        {
            // Logging is optional; without WriteToBox the traffic is simply not shown.
            if (box != null)
            {
                box.AppendText(text);
            }
        }
    }
}
