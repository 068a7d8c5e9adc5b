/*
 * Talks to an Arduino over a serial link, polling it for a snapshot of its pin and variable state
 * and sending it queued commands. A caller's periodic timer1_Tick flushes the byte2send command
 * queue. After enough ticks it sends requests that start a report chain. AnalyzeSerialReport
 * handles each reply as it arrives and requests the next report: time, then variables, digital,
 * analog and others. Replies come in on the port's DataReceived event, or under Mono on a polling
 * thread; a 127 byte marks the start of each frame, which is then read with blocking reads. Once
 * the chain completes or the tick count runs out, the tick decodes the register mirrors and
 * configuration masks into the Pins array for the detected board model.
 */
namespace arduinoMonitor
{
    using System;
    using System.Threading;

    using System.IO.Ports;
    using System.Windows.Forms;

	/// <summary>
	/// Board model, set from the protocol version report; UNKNOWN is handled like MEGA328 when
	/// resetting, while pin decoding in timer1_Tick handles only MEGA328 and LEONARD.
	/// </summary>
	public enum ArduinoModels
	{
		UNKNOWN =				0		,
		MEGA328 ,
		LEONARD ,
	} ;

    /// <summary>
    /// The numeric value of INPUT, OUTPUT or ANALOG is sent as the mode byte of a SET_PINMODE
    /// command, so reordering these members changes what the board receives.
    /// </summary>
    public enum PinModes
    {
        INPUT,		//!< Input Mode
        OUTPUT,		//!< Output Mode
        ANALOG,		//!< Analog Mode
        PWM,		//!< PWM Mode
        SERVO,		//!< Servo Mode
        SHIFT,		//!< Shift in/out Mode
        I2C			//!< I2C Mode
    };

    /// <summary>
    /// Command and report ids; each frame in either direction is STX (127), then one of these ids,
    /// then its payload. The receive side switches on the same values it requests, so a reply is
    /// expected to carry its request's id.
    /// </summary>
    public enum iArduinoCmd
    {
        REPORT_PROTOCOL_VER =       0,              //!< report firmware version
        REPORT_VARIABLES =			1,				//!< report firmware variable(s)
        REPORT_DIGITAL =			2,				//!< report digital IO
        REPORT_ANALOG =				3,				//!< report analog IO
        REPORT_OTHERS =				4,				//!< report other states
        REPORT_PROG_LIST =			13,			//!< report programlist
        REPORT_PROG_POS =			14,			//!< report program position
        REPORT_TIME =				15,				//!< report time
        SET_PINMODE =				16,				//!< Set a pin to input or output
        SET_DIGITAL =				17,				//!< Set a digital pin's state
        SET_PWM =					18,				//!< Write an analog value (PWM)
        SET_SERVO =					19,				//!< Write angle(0-180) to a Servo
        ATTACH_SERVO =				20,				//!< Attach a Servo to a pin
        STX =						127,			//!< STX
    } ;

    /// <summary>
    /// Compared with the byte of a REPORT_PROTOCOL_VER reply: 1 selects the Leonard layout, any
    /// other value the MEGA328 layout.
    /// </summary>
    public enum iArduinoProtocolVer
    {
        MEGA328v1			= 0 ,		//!< Arduino INO MEGA328v1 firmware
        LEONARDv1					,		//!< Arduino INO Leonardv1 firmware
    } ;

    /// <summary>
    /// Holds the connection and a mirror of the board's state; Dispose or the finalizer unhooks and
    /// closes the port.
    /// </summary>
    public class iArduinoTerminal : IDisposable
    {
        const int IAR_START_CHAR = 127;
        const int IAR_REPORT_VARS = 1;
        const int IAR_REPORT_DIGITAL = 2;
        const int IAR_REPORT_ANALOG = 3;
        const int IAR_REPORT_OTHERS = 4;
        /// <summary>
        /// Write position in rxbuf for bytes that arrive outside a report frame; once it reaches
        /// 255 the receive handler stops reading.
        /// </summary>
        public int rxcur = 0;
        System.IO.Ports.SerialPort serialPort1 = null;
        /// <summary>
        /// While true, timer1_Tick starts no report chain, keeps reportStatus at 0 and leaves Pins
        /// unchanged; queued commands are still flushed.
        /// </summary>
        bool monOff = false;
        public int txbytes;
        public int rxbytes;

        /// <summary>
        /// Raw byte of the last REPORT_PROTOCOL_VER reply.
        /// </summary>
        public int protoVersion;

        /// <summary>
        /// Holds bytes received outside report frames, and is also the lock object that keeps a
        /// frame parse and Disconnect from overlapping.
        /// </summary>
        public byte[] rxbuf = new byte[255];
        /// <summary>
        /// Indexed by Arduino pin number 0 to 19; entries 2 to 19 are rewritten when a report chain
        /// ends, while 0 and 1 are never touched by the decoding.
        /// </summary>
        public PinClass[] Pins = new PinClass[20];

        public ArduinoModels model = ArduinoModels.MEGA328;

        /// <summary>
        /// Filled from REPORT_VARIABLES as 26 signed 16-bit values.
        /// </summary>
        public int[] variables=new int[26];						//!< Firmware (INO) variables

        /// <summary>
        /// Count of 16-bit readings in an analog report: 6 for MEGA328, 12 for Leonard, set from
        /// the protocol version reply.
        /// </summary>
        int numOfAnalogPins = 6;
        /// <summary>
        /// Mirrors of the board's direction, output and input registers as sent in the digital
        /// report; the MEGA328 layout fills the D, B and C sets.
        /// </summary>
        private byte DDRD;
        private byte PORTD;
        private byte PIND;
        private byte DDRB;
        private byte PORTB;
        private byte PINB;
        private byte DDRC;
        private byte PORTC;
        private byte PINC;
        /// <summary>
        /// Leonard layout: one combined byte per register kind, whose bits leonardConv picks for
        /// the pins it maps to ports B, C and E; these are filled along with the D and F sets.
        /// </summary>
        private byte DDRBCE;
        private byte PORTBCE;
        private byte PINBCE;
        private byte DDRF;
        private byte PORTF;
        private byte PINF;
        /// <summary>
        /// Bit masks from the analog and others reports: a clear analog bit means that channel
        /// reads as analog, and a set pwm or servo bit (one per pin, up to 16) marks that pin's
        /// mode.
        /// </summary>
        int analogPinConf;
        int pwmPinConf;
        int servoPinConf;

        /// <summary>
        /// Readings by analog channel index, with 12 entries to fit the Leonard count.
        /// </summary>
        int[] analog=new int[12];
        /// <summary>
        /// Both arrays are indexed by pin number; a value lands only in the array whose mask bit is
        /// set for that pin, so an entry keeps its old value while its pin is in another mode.
        /// </summary>
        int[] pwmValues=new int[16];
        int[] servoValues=new int[16];

        /// <summary>
        /// Board time from the last REPORT_TIME reply, copied to each decoded pin.
        /// </summary>
        uint ArduinoMillis;

        /// <summary>
        /// Text from the last REPORT_PROG_LIST reply, set on the receive thread.
        /// </summary>
        public string arduinoProgList;

        /// <summary>
        /// Number of chain replies handled since the poll: 1 after the requests are sent, then one
        /// more for each of time, variables, digital, analog and others, so 6 means the chain is
        /// complete.
        /// </summary>
        int reportStatus = 0;
        /// <summary>
        /// Counts timer1_Tick calls; past 200 a new chain may start, and past 400 the current chain
        /// is given up.
        /// </summary>
        int tick = 0;

        /// <summary>
        /// Two 16-bit values from REPORT_PROG_POS.
        /// </summary>
        public int progS;
        public int progL;

        /// <summary>
        /// Becomes true the first time timer1_Tick publishes pin state and is not cleared again
        /// here.
        /// </summary>
        public bool initialized = false;
        /////////////////////////////////////////////////////////
        // Constructor
        /////////////////////////////////////////////////////////
        public iArduinoTerminal(string comPort, bool reset)
        {
            // Dispose old connection if any
            if (comPort == "")
            {
                // An empty name leaves no port, so every send method returns without writing.
                Dispose();
                return;
            }

            serialPort1 = new System.IO.Ports.SerialPort(comPort, 115200, System.IO.Ports.Parity.None, 8, StopBits.One);
            // A report cut short times out instead of blocking the receiver for good.
            serialPort1.ReadTimeout = 500;
            if (serialPort1 == null)
            {
                Dispose();
                return;
            }
            for (int i = 0; i < Pins.Length; i++)
                Pins[i] = new PinClass();

            rxcur = 0;
            // Open throws if the port cannot be opened, and the constructor lets that exception
            // reach the caller.
            serialPort1.Open();
            if (serialPort1.IsOpen == true)
            {
                serialPort1.RtsEnable = true;
                if (reset == true)
                {
                    // The model field still holds its default MEGA328 here, because no report has
                    // been parsed yet, so arduinoReset pulses DTR.
                    arduinoReset();
                    System.Threading.Thread.Sleep(500);
                }

                // From here on each batch of arriving bytes runs serialportDataReceived on a
                // secondary thread, not the caller's, so Pins and the other fields are written off
                // the caller's thread.
                serialPort1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(serialportDataReceived);
                // Mono never raises DataReceived on Linux, so there a background thread polls
                // BytesToRead and calls the handler; it ends when the port is closed or disposed.
                if (Type.GetType("Mono.Runtime") != null)
                {
                    // The thread keeps its own reference to this port object, so the loop stops
                    // when the port is closed; any exception thrown by the handler ends the thread
                    // through the empty catch.
                    System.IO.Ports.SerialPort port = serialPort1;
                    Thread receiver = new Thread(() =>
                    {
                        try
                        {
                            // The handler gets null event args, which it does not use.
                            while (port.IsOpen)
                            {
                                if (port.BytesToRead > 0)
                                    serialportDataReceived(port, null);
                                else
                                    Thread.Sleep(1);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    });
                    // A background thread does not keep the process alive after the rest of the
                    // program exits.
                    receiver.IsBackground = true;
                    receiver.Start();
                }

                tick = 0;
                reportStatus = 0;
            }
        }
        //Implement IDisposable.
        public void Dispose()
        {
            // Also the cleanup path for the constructor's empty-name case, where there is no port
            // and Disconnect does nothing.
            Disconnect();
            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method 
        // does not get called.
        ~iArduinoTerminal()
        {
            Disconnect();
        }

        void Connect()
        {
        }
        void Disconnect()
        {
            // Taking rxbuf waits for any frame being parsed on the receive thread to finish before
            // the port is closed.
            lock (rxbuf)
            {
                if (serialPort1 != null)
                {
                    // A new delegate for the same method and target removes the one added in the
                    // constructor, since delegate equality compares target and method.
                    serialPort1.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(serialportDataReceived);
                    serialPort1.Close();
                    serialPort1.Dispose();
                    serialPort1 = null;
                }
            }
        }
        /////////////////////////////////////////////////////////
        // Serial port read
        /////////////////////////////////////////////////////////
        private void serialportDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Same lock as Disconnect, so the port cannot be closed midway through a frame.
            lock (rxbuf)
            {
                byte b;
                // Once rxbuf is full the handler returns without reading, so further bytes, report
                // frames included, are left unread while rxcur stays at 255.
                if (rxcur >= rxbuf.Length)
                    return;

                while (serialPort1.IsOpen == true && serialPort1.BytesToRead > 0)
                {
                    b = (byte)serialPort1.ReadByte();
                    rxbytes++;

                    // A 127 byte starts a frame whose id and payload AnalyzeSerialReport reads
                    // straight from the port; the 127 itself is never stored in rxbuf.
                    if (b == IAR_START_CHAR)
                    {
                        try
                        {
                            // A TimeoutException from a short frame drops that frame and keeps the
                            // loop reading; other exceptions propagate out of the handler.
                            AnalyzeSerialReport();
                        }
                        catch (TimeoutException)
                        {
                        }
                        continue;
                    }

                    // Bytes outside frames, such as the payload after an unknown report id, are
                    // kept here in arrival order.
                    rxbuf[rxcur]=b;
                    rxcur++;
                    if (rxcur >= rxbuf.Length)
                        break;
                }
            }
        }

        /// <summary>
        /// Parses one report after its start byte. Each case reads a fixed byte count with blocking
        /// ReadByte, so a short frame stalls the receive thread until data or the read timeout,
        /// after which the receive handler drops the frame.
        /// </summary>
        void AnalyzeSerialReport()
        {
            if (!serialPort1.IsOpen)
                return;

            // An id that matches no case reads nothing more, so its payload is left for the
            // receive loop to store in rxbuf.
            int	report=serialPort1.ReadByte();
            // Reused by each case that asks for the next report in the chain; the protocol
            // version, others, program list and position replies send none.
            byte[] request = new byte[2];
            switch (report)
            {
                case (byte)iArduinoCmd.REPORT_PROTOCOL_VER:
                    protoVersion = serialPort1.ReadByte();
                    // Example: a version byte of 1 sets LEONARD and 12 analog readings; 0 or any
                    // other value sets MEGA328 and 6.
                    if (protoVersion == (int)iArduinoProtocolVer.LEONARDv1) // Leonard: 1
                    {
                        model = ArduinoModels.LEONARD;
                        numOfAnalogPins = 12;
                    }
                    else
                    {
                        model = ArduinoModels.MEGA328;
                        numOfAnalogPins = 6;
                    }

                    break;
                case (byte)iArduinoCmd.REPORT_TIME:
                    uint time=0;
                    for (int i=0;i<4; i++)
                    {
                        // Four bytes are read most significant first: 0x00, 0x01, 0x86, 0xA0 shift
                        // in to 100000.
                        time = (time << 8) | (byte)serialPort1.ReadByte();
                    }
                    ArduinoMillis = time;

                    // Each handled chain reply increments reportStatus and requests the next
                    // report, which is how the chain advances between timer ticks.
                    reportStatus ++;
                    request[0]=IAR_START_CHAR;
                    request[1]=(byte)iArduinoCmd.REPORT_VARIABLES;
                    serialWrite(request, 2);
                    break;

                case (byte)iArduinoCmd.REPORT_VARIABLES:
                    for (int i=0;i<26; i++)
                    {
                        int	value;
                        value = serialPort1.ReadByte();
                        // The big-endian pair is cast to short to restore the sign: 0xFF, 0xFE
                        // gives 0xFFFE, which becomes -2.
                        value = (short)((value << 8) | serialPort1.ReadByte());
                        variables[i]=value;
                    }
                    reportStatus ++;
                    request[0]=IAR_START_CHAR;
                    request[1]=(byte)iArduinoCmd.REPORT_DIGITAL;
                    serialWrite(request, 2);
                    break;

                case (byte)iArduinoCmd.REPORT_DIGITAL:
                    // Both layouts read exactly nine bytes, as direction, output and input for
                    // each of three register sets, but the sets differ.
                    if (model == ArduinoModels.LEONARD) // Leonard
                    {
                        DDRD = (byte)serialPort1.ReadByte();
                        PORTD = (byte)serialPort1.ReadByte();
                        PIND = (byte)serialPort1.ReadByte();
                        DDRF = (byte)serialPort1.ReadByte();
                        PORTF = (byte)serialPort1.ReadByte();
                        PINF = (byte)serialPort1.ReadByte();
                        DDRBCE = (byte)serialPort1.ReadByte();
                        PORTBCE = (byte)serialPort1.ReadByte();
                        PINBCE = (byte)serialPort1.ReadByte();
                    }
                    else
                    {
                        DDRD = (byte)serialPort1.ReadByte();
                        PORTD = (byte)serialPort1.ReadByte();
                        PIND = (byte)serialPort1.ReadByte();
                        DDRB = (byte)serialPort1.ReadByte();
                        PORTB = (byte)serialPort1.ReadByte();
                        PINB = (byte)serialPort1.ReadByte();
                        DDRC = (byte)serialPort1.ReadByte();
                        PORTC = (byte)serialPort1.ReadByte();
                        PINC = (byte)serialPort1.ReadByte();
                    }

                    reportStatus ++;
                    request[0]=IAR_START_CHAR;
                    request[1]=(byte)iArduinoCmd.REPORT_ANALOG;
                    serialWrite(request, 2);
                    break;

                case (byte)iArduinoCmd.REPORT_ANALOG:
                    // Leonard sends a two-byte mask with the high byte first, while MEGA328 sends
                    // one byte; bits 0 to 5 map to pins 14 to 19, and on Leonard bits 6 to 11 map
                    // to further channels.
                    analogPinConf = (byte)serialPort1.ReadByte();
                    if (model == ArduinoModels.LEONARD)
                        analogPinConf = (analogPinConf << 8) | (byte)serialPort1.ReadByte();
                    for (int i = 0; i < numOfAnalogPins; i++)
                    {
                        int val = serialPort1.ReadByte();
                        // Readings are unsigned and big-endian: 0x03, 0xFF gives 1023.
                        val = (val << 8) | serialPort1.ReadByte();
                        analog[i] = val;
                    }	
                    reportStatus ++;
                    request[0] = IAR_START_CHAR;
                    request[1] = (byte)iArduinoCmd.REPORT_OTHERS;
                    serialWrite(request, 2);
                    break;

                case (byte)iArduinoCmd.REPORT_OTHERS:
                    // Two 16-bit masks, high byte first, with one bit per pin number.
                    pwmPinConf = serialPort1.ReadByte();
                    pwmPinConf = (pwmPinConf << 8) | serialPort1.ReadByte();
                    servoPinConf = serialPort1.ReadByte();
                    servoPinConf = (servoPinConf << 8) | serialPort1.ReadByte();

                    // Each of the 16 value bytes is consumed even when its pin has neither bit
                    // set, so the frame length stays fixed; such a byte is discarded.
                    for (int i = 0; i < 16; i++)
                    {
                        int val = serialPort1.ReadByte();

                        if ((pwmPinConf & (1 << i)) != 0)
                            pwmValues[i] = val;
                        else if ((servoPinConf & (1 << i)) != 0)
                            servoValues[i] = val;
                    }
                    // Last link of the chain: no request follows, and reportStatus reaches 6 here
                    // if every earlier reply arrived.
                    reportStatus ++;
                    break;

                case (byte)iArduinoCmd.REPORT_PROG_LIST:
                {
                    string s="";
                    char	b;
                    // read string
                    b=(char)serialPort1.ReadByte();
                    // Characters are read up to the next 127, which is consumed here so the
                    // receive loop does not take it as a new frame; each byte becomes one char.
                    while (b!=IAR_START_CHAR)
                    {
                        s+=b;
                        b=(char)serialPort1.ReadByte();
                    }
                    // The old string's lock is held only while the field is cleared; the new text
                    // is assigned after the lock is released.
                    if (arduinoProgList != null)
                    {
                        lock (arduinoProgList)
                        {
                            arduinoProgList = null;
                        }
                    }
                    arduinoProgList=s;
                }
                    break;

                case (byte)iArduinoCmd.REPORT_PROG_POS:
                    // Each value is two bytes, high byte first.
                    progS=serialPort1.ReadByte();
                    progS = (progS << 8) | serialPort1.ReadByte();
                    progL=serialPort1.ReadByte();
                    progL = (progL << 8) | serialPort1.ReadByte();
                    break;
            }
        }
        //////////////////////////////////////////////////////////////////////////
        //!< One tick for timer
        /*!
         * called by timer to sequence working loop 
         * Returns true if all values are updated
         */
        public bool timer1_Tick(object sender, EventArgs e)
        {
            bool ret=false;

            tick++;

            // Queued commands are sent even while monitoring is off; the queue is emptied under
            // the same lock the command methods use to append.
            lock (byte2send)
            {
                if (byte2send.len > 0)
                {
                    serialWrite(byte2send.buf, byte2send.len);
                    byte2send.len=0;
                }
            }

            // A new chain starts only when none is pending and more than 200 ticks have passed.
            if (monOff==false && (reportStatus == 0))
            {
                if (tick>200)
                {
                    byte[] request = new byte[2];
                    request[0]=IAR_START_CHAR;
                    request[1]=(byte)iArduinoCmd.REPORT_PROTOCOL_VER;
                    serialWrite(request, 2);

                    request[0]=IAR_START_CHAR;
                    request[1]=(byte)iArduinoCmd.REPORT_PROG_POS;
                    serialWrite(request, 2);
                    // The protocol version and position replies do not change reportStatus, so
                    // only the five replies of the time chain bring it from 1 to 6.
                    reportStatus=1;

                    request[0]=IAR_START_CHAR;
                    request[1]=(byte)iArduinoCmd.REPORT_TIME;
                    serialWrite(request, 2);
                }
            }
            if (monOff==true) {
                reportStatus = 0;
            }
            else
            {
                // The chain is done when reportStatus passes 5, or abandoned when tick passes 400;
                // both paths publish the current mirrors and return true, so after a timeout Pins
                // shows whatever was last received.
                if (reportStatus>5 || tick>400)
                {
                    // Example: a chain that finishes at tick 205 leaves tick at 195, so the next
                    // poll waits until tick reaches 201. One abandoned at 401 drops to 391 and is
                    // capped at 200. After a long monOff stretch tick is already past 400, so the
                    // first tick after resuming both sends a poll and takes this branch.
                    tick-=10;
                    if (tick>200)
                        tick=200;
                    reportStatus=0;

                    // For pins 2 to 13 the first condition that holds wins: PWM mask, then servo
                    // mask, then a set direction bit for output, else input; Output and Input are
                    // each written only in their own branch.
                    if (model == ArduinoModels.MEGA328) // Arduino INO (MEGA328)
                    {
                        // Digital pins 2 to 7 are bits 2 to 7 of the D registers, using the same
                        // index.
                        for (int i = 2; i < 8; i++)
                        {
                            Pins[i].millis = ArduinoMillis;
                            if ((pwmPinConf & (1 << i))!=0)
                            {
                                Pins[i].mode = PinModes.PWM;
                                Pins[i].Output=pwmValues[i];
                            }
                            else if ((servoPinConf & (1 << i))!=0)
                            {
                                Pins[i].mode = PinModes.SERVO;
                                Pins[i].Output=servoValues[i];
                            }
                            else if ((DDRD & (1 << i))!=0)
                            {
                                Pins[i].mode = PinModes.OUTPUT;
                                if ((PORTD & (1 << i))!=0) Pins[i].Output=1;
                                else Pins[i].Output = 0 ;
                            }
                            else
                            {
                                Pins[i].mode = PinModes.INPUT;
                                if ((PIND & (1 << i))!=0) Pins[i].Input=1;
                                else Pins[i].Input = 0 ;
                            }
                        }
                        // Pins 8 to 13 are bits 0 to 5 of the B registers, counted by j.
                        for (int i = 8, j=0; i <= 13; i++, j++)
                        {
                            Pins[i].millis = ArduinoMillis;
                            if ((pwmPinConf & (1 << i))!=0)
                            {
                                Pins[i].mode = PinModes.PWM;
                                Pins[i].Output=pwmValues[i];
                            }
                            else if ((servoPinConf & (1 << i))!=0)
                            {
                                Pins[i].mode = PinModes.SERVO;
                                Pins[i].Output=servoValues[i];
                            }
                            else if ((DDRB & (1 << j))!=0)
                            {
                                Pins[i].mode = PinModes.OUTPUT;
                                if ((PORTB & (1 << j))!=0) Pins[i].Output=1;
                                else Pins[i].Output = 0;
                            }
                            else
                            {
                                Pins[i].mode = PinModes.INPUT;
                                if ((PINB & (1 << j))!=0) Pins[i].Input=1;
                                else Pins[i].Input = 0;
                            }
                        }
                        // Pins 14 to 19 are analog channels 0 to 5 and C register bits 0 to 5; a
                        // clear analog mask bit wins over the digital registers.
                        for (int i = 14, j=0; i <= 19; i++, j++)
                        {
                            Pins[i].millis = ArduinoMillis;
                            if ( (analogPinConf & (1 << j)) == 0)
                            {
                                Pins[i].mode = PinModes.ANALOG;
                                Pins[i].Input=analog[j];
                            }
                            else if ((DDRC & (1 << j))!=0)
                            {
                                Pins[i].mode = PinModes.OUTPUT;
                                if ((PORTC & (1 << j))!=0) Pins[i].Output=1;
                                else Pins[i].Output=0;
                            }
                            else
                            {
                                Pins[i].mode = PinModes.INPUT;
                                if ((PINC & (1 << j))!=0) Pins[i].Input=1;
                                else Pins[i].Input=0;
                            }
                        }
                    }
                    else if (model == ArduinoModels.LEONARD) // Arduino INO (Leonard)
                    {
                        // Leonard pin bits are scattered across the D, F and combined registers,
                        // so leonardDDR, leonardPORT and leonardPIN pick the bit for each pin.
                        for (int pin = 2; pin <= 13; pin++)
                        {
                            Pins[pin].millis = ArduinoMillis;
                            if ((pwmPinConf & (1 << pin))!=0)
                            {
                                Pins[pin].mode = PinModes.PWM;
                                Pins[pin].Output=pwmValues[pin];
                            }
                            else if ((servoPinConf & (1 << pin))!=0)
                            {
                                Pins[pin].mode = PinModes.SERVO;
                                Pins[pin].Output=servoValues[pin];
                            }
                            else if (leonardDDR(pin)!=0)
                            {
                                Pins[pin].mode = PinModes.OUTPUT;
                                if (leonardPORT(pin)!=0) Pins[pin].Output=1;
                                else Pins[pin].Output = 0 ;
                            }
                            else
                            {
                                Pins[pin].mode = PinModes.INPUT;
                                if (leonardPIN(pin)!=0) Pins[pin].Input=1;
                                else Pins[pin].Input = 0 ;
                            }
                        }
                        // Same rule as the MEGA328 analog pins, but the digital fallback uses the
                        // F register through leonardConv.
                        for (int pin = 14, j=0; pin <= 19; pin++, j++)
                        {
                            Pins[pin].millis = ArduinoMillis;
                            if ((analogPinConf & (1 << j))==0)
                            {
                                Pins[pin].mode = PinModes.ANALOG;
                                Pins[pin].Input=analog[j];
                            }
                            else if (leonardDDR(pin)!=0)
                            {
                                Pins[pin].mode = PinModes.OUTPUT;
                                if (leonardPORT(pin)!=0) Pins[pin].Output=1;
                                else Pins[pin].Output = 0;
                            }
                            else
                            {
                                Pins[pin].mode = PinModes.INPUT;
                                if (leonardPIN(pin)!=0) Pins[pin].Input=1;
                                else Pins[pin].Input = 0;
                            }
                        }
                        // Channels 6 to 11 share digital pins 4, 6, 8, 9, 10 and 12; a clear mask
                        // bit overrides the mode set above. Example: bit 7 clear makes pin 6
                        // ANALOG with analog[7].
                        for (int i=6 ; i<12 ; i ++)
                        {
                            if ((analogPinConf & (1 << i))==0)
                            {
                                int[] channelPins={4,6,8,9,10,12};
                                int pin=channelPins[i-6];
                                Pins[pin].mode = PinModes.ANALOG;
                                Pins[pin].Input=analog[i];
                            }
                        }
                    }
                    ret=true;
                }
            }
            if (ret==true)
            {
                initialized=true;
            }
            return ret;
        }

        /// <summary>
        /// Each returns 0 or 1 for one pin from the matching register kind.
        /// </summary>
        int leonardDDR(int pin) {return leonardConv(DDRD, DDRF, DDRBCE, pin);}
        int leonardPORT(int pin) {return leonardConv(PORTD, PORTF, PORTBCE, pin);}
        int leonardPIN(int pin) {return leonardConv(PIND, PINF, PINBCE, pin);}
        /// <summary>
        /// Maps a pin number to one bit of one register; pins outside 0 to 19 yield 0, which the
        /// tick reads as input and low. Example: pin 9 takes bit 5 of BCE.
        /// </summary>
        int leonardConv(int D, int F, int BCE, int pin)
        {
            switch (pin)//convert to MEGA bit pins
            {
                case 0:		return (D>>2)&1;	//0 PD2 INT2/RXD1
                case 1:		return (D>>3)&1;	//1 PD3 INT3/TXD1
                case 2:		return (D>>1)&1;	//2 PD1 INT1/SDA
                case 3:		return (D)&1;		//3 PD0 INT0/SCL
                case 4:		return (D>>4)&1;	//4 PD4
                case 5:		return (BCE>>2)&1;	//5 PC2 OC3A/#OC4A
                case 6:		return (D>>7)&1;	//6 PD7 T0/OC4D
                case 7:		return (BCE)&1;		//7 PE0 RXD0/PCINT8
                case 8:		return (BCE>>4)&1;	//8 PE4 TXD0/PCINT9
                case 9:		return (BCE>>5)&1;	//9 PE5 OC3C/INT5
                case 10:	return (BCE>>6)&1;	//10 PE6 T3/INT6
                case 11:	return (BCE>>7)&1;	//11 PE7 ICP3/CLK0/OC4A
                case 12:	return (D>>6)&1;	//12 PD6 T1/OC4D/ADC9
                case 13:	return (BCE>>3)&1;	//13 PC7 OC3A/#OC4A
                case 14:	return (F>>7)&1;	//14 PF7 ADC7/TDI
                case 15:	return (F>>6)&1;	//15 PF6 ADC6/TDO
                case 16:	return (F>>5)&1;	//16 PF5 ADC5/TMS
                case 17:	return (F>>4)&1;	//17 PF4 ADC4/TCK
                case 18:	return (F>>1)&1;	//18 PF1 ADC1
                case 19:	return (F)&1;		//19 PF0 ADC0
                default:	return 0;
            }
        }
        public void serialWrite(byte[] buf, int sz)
        {
            // Without a port nothing is written and txbytes stays unchanged.
            if (serialPort1 == null)
                return;
            // Locks the port object itself, which serialWriteString also holds; the lock is
            // re-entrant for the same thread, so that nested call does not block.
            lock (serialPort1)
            {
                if (serialPort1.IsOpen)
                {
                    try
                    {
                        // txbytes counts only bytes that Write accepted without throwing.
                        serialPort1.Write(buf, 0, sz);
                        txbytes += sz;
                    }
                    catch (Exception	ex)
                    {
                        // Any write failure is printed to the console and swallowed, so callers
                        // get no error.
                        System.Console.WriteLine(ex.Message);
                    }
                }
            }
        }
        public void arduinoReset()
        {
            if (serialPort1 == null || !serialPort1.IsOpen)
                return;

            // Leonard gets no DTR pulse, but the report state is reset for every model.
            if (model == ArduinoModels.MEGA328 || model == ArduinoModels.UNKNOWN) // Arduino INO (MEGA328)
            {
                serialPort1.DtrEnable=true;
                serialPort1.DtrEnable=false;
            }
            // With tick and reportStatus zeroed, no new chain starts until 200 more ticks have
            // passed.
            reportStatus=0;
            tick=0;
        }
        public void serialWriteString(string s)
        {
            if (serialPort1 == null || !serialPort1.IsOpen)
                return;

            lock (serialPort1)
            {
                // Strings are sent in chunks of at most 256 bytes: 600 characters go out as 256,
                // 256 and 88, and an empty string sends nothing.
                byte[] buf = new byte[256];

                int	sz= s.Length;
                int offset=0;
                while (sz>0)
                {
                    int xfer;
                    if (sz < buf.Length)
                        xfer=sz;
                    else
                        xfer=buf.Length;

                    for (int i=0;i<xfer;i++)
                    {
                        // Each char is cast to its low eight bits.
                        buf[i]=(byte)s[offset];
                        offset++;
                    }
                    serialWrite(buf, xfer);
                    sz-=xfer;
                }
            }
        }
        /////////////////////////////////////////////////////////
        // Serial port write
        // Calling conventions
        // pinMode(idx, mode)            idx-pin number, Mode-Output/Input/..
        // digitalWrite(idx, value)      idx-pin number, value: 1/0
        /////////////////////////////////////////////////////////
        public void pinMode(int idx, PinModes mode)
        {
            // Every command is a four-byte frame appended to byte2send and sent on the next
            // timer1_Tick; SHIFT and I2C queue nothing.
            if (mode == PinModes.INPUT)
            {
                //Send order "setpin"
                lock (byte2send)
                {
                    // If four more bytes would not fit in the 2048-byte buffer, everything queued
                    // so far is dropped and the buffer starts again with this command.
                    if (byte2send.len + 4 > byte2send.buf.Length)
                        byte2send.len = 0;

                    byte2send.buf[byte2send.len++] = IAR_START_CHAR;
                    byte2send.buf[byte2send.len++] = (int)iArduinoCmd.SET_PINMODE;
                    byte2send.buf[byte2send.len++] = (byte)idx;
                    byte2send.buf[byte2send.len++] = (byte)PinModes.INPUT;
                }
            }
            else if (mode == PinModes.ANALOG)
            {
                //Send order "setpin"
                lock (byte2send)
                {
                    if (byte2send.len + 4 > byte2send.buf.Length)
                        byte2send.len = 0;

                    byte2send.buf[byte2send.len++] = IAR_START_CHAR;
                    byte2send.buf[byte2send.len++] = (int)iArduinoCmd.SET_PINMODE;
                    byte2send.buf[byte2send.len++] = (byte)idx;
                    byte2send.buf[byte2send.len++] = (byte)PinModes.ANALOG;
                }
            }
            else if (mode == PinModes.SERVO)
            {
                //Send order "attachServo"
                lock (byte2send)
                {
                    if (byte2send.len + 4 > byte2send.buf.Length)
                        byte2send.len = 0;

                    byte2send.buf[byte2send.len++] = IAR_START_CHAR;
                    byte2send.buf[byte2send.len++] = (int)iArduinoCmd.ATTACH_SERVO;
                    // Servo frames carry a slot number of pin minus 2, then the pin itself: pin 9
                    // goes as slot 7.
                    byte2send.buf[byte2send.len++] = (byte)(idx - 2);
                    byte2send.buf[byte2send.len++] = (byte)idx;
                }
            }
            else if (mode == PinModes.PWM || mode == PinModes.OUTPUT)
            {
                //Send order "setpin"
                lock (byte2send)
                {
                    if (byte2send.len + 4 > byte2send.buf.Length)
                        byte2send.len = 0;

                    byte2send.buf[byte2send.len++] = IAR_START_CHAR;
                    byte2send.buf[byte2send.len++] = (int)iArduinoCmd.SET_PINMODE;
                    byte2send.buf[byte2send.len++] = (byte)idx;
                    // PWM is sent as plain OUTPUT mode, so the board receives no distinct PWM
                    // setting from this call.
                    byte2send.buf[byte2send.len++] = (byte)PinModes.OUTPUT;
                }
            }
        }
        public void digitalWrite(int idx, int value)
        {
            byte writeval;

            // Any nonzero value is sent as 1.
            if (value==0) writeval=0; else writeval=1;
            //Send order "setpin"
            lock (byte2send)
            {
                if (byte2send.len + 4 > byte2send.buf.Length)
                    byte2send.len = 0;

                byte2send.buf[byte2send.len++] = IAR_START_CHAR;
                byte2send.buf[byte2send.len++] = (int)iArduinoCmd.SET_DIGITAL;
                byte2send.buf[byte2send.len++] = (byte)idx;
                byte2send.buf[byte2send.len++] = writeval;
            }
        }

        public void analogWrite(int idx, int value)
        {
            byte writeval;
            // Clamped to the byte range: 300 is sent as 255 and -5 as 0.
            if (value>255) writeval=255;
            else if (value<0) writeval=0;
            else writeval=(byte)value;

            //Send order "analogWrite"
            lock (byte2send)
            {
                // Unlike pinMode and digitalWrite, a full queue drops this command and keeps what
                // is already queued.
                if (byte2send.len + 4 > byte2send.buf.Length)
                    return;

                byte2send.buf[byte2send.len++] = IAR_START_CHAR;
                byte2send.buf[byte2send.len++] = (int)iArduinoCmd.SET_PWM;
                byte2send.buf[byte2send.len++] = (byte)idx;
                byte2send.buf[byte2send.len++] = writeval;
            }
        }

        public void ServoWrite(int idx, int value)
        {
            byte writeval;
            // Angles are clamped to 0 to 180 before being queued; a full queue drops the command.
            if (value > 180) writeval = 180;
            else if (value < 0) writeval = 0;
            else writeval = (byte)value;

            //Send order "servoWrite"
            lock (byte2send)
            {
                if (byte2send.len + 4 > byte2send.buf.Length)
                    return;

                byte2send.buf[byte2send.len++] = IAR_START_CHAR;
                byte2send.buf[byte2send.len++] = (int)iArduinoCmd.SET_SERVO;
                // Uses the same pin-minus-2 slot numbering as ServoAttach.
                byte2send.buf[byte2send.len++] = (byte)(idx - 2);
                byte2send.buf[byte2send.len++] = writeval;
            }
        }

        /// <summary>
        /// Queues the same frame as pinMode with SERVO.
        /// </summary>
        public void ServoAttach(int idx)
        {
            lock (byte2send)
            {
                if (byte2send.len + 4 > byte2send.buf.Length)
                    byte2send.len = 0;

                byte2send.buf[byte2send.len++] = IAR_START_CHAR;
                byte2send.buf[byte2send.len++] = (int)iArduinoCmd.ATTACH_SERVO;
                byte2send.buf[byte2send.len++] = (byte)(idx - 2);
                byte2send.buf[byte2send.len++] = (byte)idx;
            }
        }

        public byte2send_C byte2send = new byte2send_C(); 
        /// <summary>
        /// Outgoing command queue: a fixed 2048-byte buffer and a fill count, locked on the
        /// instance by every writer and by timer1_Tick, which sends and empties it.
        /// </summary>
        public class byte2send_C
        {
            public byte2send_C()
            {
                buf = new byte[2048];
                len = 0;
            }
            public byte[] buf;
            public int len;
        }

        /// <summary>
        /// Takes effect on the next timer1_Tick.
        /// </summary>
        public void setmonOff(bool b)
        {
            monOff=b;
        }
    }
}
