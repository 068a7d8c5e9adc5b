/*
 * Shows a board reached over a serial port in a window and sends it commands. Connect builds an
 * iArduinoTerminal on the typed port and starts timer1. On each tick the terminal processes the
 * board's traffic; when it reports an update, showBoard redraws pins, variables and the program
 * listing, and pending terminal text moves into termBox. Every command handler acts only while a
 * terminal exists, and disconnect stops the timer before disposing the terminal.
 */
namespace arduinoMonitor
{
    using System;
    using System.IO.Ports;
    using System.Text;
    using System.Windows.Forms;

    public partial class Form1 : Form
    {
        /// <summary>
        /// Null while disconnected; every handler but timer1_Tick checks it, and that one runs only
        /// between a successful connect and disconnect.
        /// </summary>
        iArduinoTerminal arduino = null;
        /// <summary>
        /// Status prefix kept between ticks: "Connected to" plus the port until the first update,
        /// then model, protocol and millis written by showBoard.
        /// </summary>
        string boardState = "";

        public Form1()
        {
            InitializeComponent();
            // Ports are read once here, so a port that appears later is not offered in the list,
            // though it can still be typed.
            portBox.Items.AddRange(SerialPort.GetPortNames());
            modeBox.Items.AddRange(Enum.GetNames(typeof(PinModes)));
            modeBox.SelectedIndex = 0;
            // Rows are created in pin order 2 to 19 and variable order a to z, because showBoard
            // finds them by index (pin 13 is row 11, variable z is row 25).
            for (int pin = 2; pin < 20; pin++)
                pinList.Items.Add(new ListViewItem(new string[] { pin.ToString(), "", "" }));
            for (char name = 'a'; name <= 'z'; name++)
                varList.Items.Add(new ListViewItem(new string[] { name.ToString(), "" }));
        }

        void connectButton_Click(object sender, EventArgs e)
        {
            // Disposes any earlier terminal and stops the timer first, so a second Connect never
            // leaves two terminals on ports.
            disconnect();
            string port = portBox.Text.Trim();
            if (port == "")
            {
                statusLabel.Text = "No port given, nothing connected";
                return;
            }
            try
            {
                // If opening fails, the message goes to statusLabel and the timer stays stopped,
                // since disconnect already ran.
                arduino = new iArduinoTerminal(port, resetCheck.Checked);
            }
            catch (Exception ex)
            {
                statusLabel.Text = ex.Message;
                return;
            }
            // The checkbox is applied here because its change handler does nothing while no
            // terminal exists.
            arduino.setmonOff(!monitorCheck.Checked);
            boardState = "Connected to " + port;
            timer1.Start();
        }

        void disconnect()
        {
            timer1.Stop();
            if (arduino != null)
            {
                arduino.Dispose();
                arduino = null;
                statusLabel.Text = "Disconnected";
            }
        }

        void disconnectButton_Click(object sender, EventArgs e)
        {
            disconnect();
        }

        void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            disconnect();
        }

        void timer1_Tick(object sender, EventArgs e)
        {
            // True means new report data arrived; only then are the lists redrawn, while text and
            // counters below refresh on every tick.
            if (arduino.timer1_Tick(sender, e))
                showBoard();

            // The board's text outside report frames waits in rxbuf until it is taken here.
            lock (arduino.rxbuf)
            {
                if (arduino.rxcur > 0)
                {
                    // Code page 28591 (ISO-8859-1) turns each byte into exactly one character, so
                    // any byte value reaches the box.
                    termBox.AppendText(Encoding.GetEncoding(28591).GetString(arduino.rxbuf, 0, arduino.rxcur));
                    arduino.rxcur = 0;
                }
            }
            statusLabel.Text = boardState + "   sent " + arduino.txbytes + "   received " + arduino.rxbytes;
        }

        void showBoard()
        {
            // The board's running time is taken from pin 2's record.
            boardState = arduino.model + "   protocol " + arduino.protoVersion + "   millis " + arduino.Pins[2].millis;
            for (int pin = 2; pin < 20; pin++)
            {
                PinClass p = arduino.Pins[pin];
                ListViewItem item = pinList.Items[pin - 2];
                item.SubItems[1].Text = p.mode.ToString();
                // Input and analog pins show the value read from the board; all other modes show
                // the last value written.
                if (p.mode == PinModes.INPUT || p.mode == PinModes.ANALOG)
                    item.SubItems[2].Text = p.Input.ToString();
                else
                    item.SubItems[2].Text = p.Output.ToString();
            }
            for (int i = 0; i < 26; i++)
                varList.Items[i].SubItems[1].Text = arduino.variables[i].ToString();

            string list = arduino.arduinoProgList;
            // Assigned only when the listing changed, so an unchanged listing is not rewritten on
            // every update.
            if (list != null && list != progBox.Text)
                progBox.Text = list;
            // Highlights the part of the listing given by progS and progL; HideSelection is off,
            // so the highlight shows without focus.
            if (progBox.SelectionStart != arduino.progS || progBox.SelectionLength != arduino.progL)
                progBox.Select(arduino.progS, arduino.progL);
        }

        void listButton_Click(object sender, EventArgs e)
        {
            // Asks for the program listing; the reply surfaces in arduinoProgList on a later tick
            // and is drawn by showBoard.
            if (arduino != null)
                arduino.serialWrite(new byte[] { (byte)iArduinoCmd.STX, (byte)iArduinoCmd.REPORT_PROG_LIST }, 2);
        }

        void termInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter)
                return;
            // Keeps the Enter key from reaching the box; the line goes out with CR LF and the box
            // is cleared even when nothing is connected.
            e.SuppressKeyPress = true;
            if (arduino != null)
                arduino.serialWriteString(termInput.Text + "\r\n");
            termInput.Clear();
        }

        void setModeButton_Click(object sender, EventArgs e)
        {
            // modeBox is a drop-down list filled from PinModes names, so Enum.Parse always gets a
            // valid name.
            if (arduino != null)
                arduino.pinMode((int)pinNumber.Value, (PinModes)Enum.Parse(typeof(PinModes), modeBox.Text));
        }

        void digitalButton_Click(object sender, EventArgs e)
        {
            // valueNumber allows -32768 to 32767; range limits per command are left to the
            // terminal, which clamps analog and servo values.
            if (arduino != null)
                arduino.digitalWrite((int)pinNumber.Value, (int)valueNumber.Value);
        }

        void analogButton_Click(object sender, EventArgs e)
        {
            if (arduino != null)
                arduino.analogWrite((int)pinNumber.Value, (int)valueNumber.Value);
        }

        void servoButton_Click(object sender, EventArgs e)
        {
            if (arduino != null)
                arduino.ServoWrite((int)pinNumber.Value, (int)valueNumber.Value);
        }

        void resetButton_Click(object sender, EventArgs e)
        {
            if (arduino != null)
                arduino.arduinoReset();
        }

        void monitorCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (arduino != null)
                arduino.setmonOff(!monitorCheck.Checked);
        }
    }
}
