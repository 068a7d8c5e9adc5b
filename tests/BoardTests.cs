/*
 * Tests run a real iArduinoTerminal against a board script on a pseudo-terminal, ticking it from
 * the test thread. Each test starts a Board with options that fix pins, variables, model or
 * program, then ticks through tickUntil, which gathers the board's loose text into text and waits
 * for a condition. Commands sent between ticks are then checked through Pins, variables and the
 * listing fields.
 */
namespace arduinoMonitor
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Xunit;

    // Runs iArduinoTerminal against stubs/board.py on a pseudo-terminal, ticked as the window's
    // 10 ms timer ticks it; `make test` preloads stubs/ptyserial.so so that Mono opens the pty.
    public class BoardTests
    {
        /// <summary>
        /// Collects the board's loose text across all tickUntil calls of one test, since xUnit
        /// makes a new instance per test.
        /// </summary>
        StringBuilder text = new StringBuilder();

        sealed class Board : IDisposable
        {
            Process process;
            /// <summary>
            /// A fresh file name per Board, so tests running together never share a link.
            /// </summary>
            public string link = Path.Combine(Path.GetTempPath(), "ttyTEST" + Guid.NewGuid().ToString("N"));

            public Board(string args)
            {
                string root = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(root, "stubs", "board.py")))
                    root = Path.GetDirectoryName(root.TrimEnd('/'));
                process = Process.Start(new ProcessStartInfo("python3", Path.Combine(root, "stubs", "board.py") + " " + link + " " + args) { UseShellExecute = false });
                // Waits up to 500 × 10 ms, about 5 s, for the script to create the link; no error
                // is raised if it never does, and opening the terminal then fails.
                for (int i = 0; i < 500 && !File.Exists(link); i++)
                    Thread.Sleep(10);
            }

            public void Dispose()
            {
                // Killing before deleting the link ends the script's hold on the pseudo-terminal,
                // and WaitForExit keeps the next test from starting beside it.
                process.Kill();
                process.WaitForExit();
                File.Delete(link);
            }
        }

        // Ticks until timer1_Tick returns true with done() holding, taking the board's text from
        // rxbuf as the window does.
        void tickUntil(iArduinoTerminal arduino, Func<bool> done)
        {
            // Up to 1500 ticks of 10 ms, about 15 s, before the final assert.
            for (int i = 0; i < 1500; i++)
            {
                Thread.Sleep(10);
                bool updated = arduino.timer1_Tick(null, EventArgs.Empty);
                lock (arduino.rxbuf)
                {
                    // Emptying rxbuf under its lock mirrors the window, so text arriving while the
                    // buffer is read is not lost.
                    text.Append(Encoding.ASCII.GetString(arduino.rxbuf, 0, arduino.rxcur));
                    arduino.rxcur = 0;
                }
                // done is checked only after an update, so a condition met earlier still waits for
                // the next report.
                if (updated && done())
                    return;
            }
            Assert.True(done(), "the board's reports never showed it");
        }

        [Fact]
        public void MonitorsMega328()
        {
            using (Board board = new Board("--var a=1234 --var z=-300 --analog 0=100 --analog 5=1023 --high 3"))
            using (iArduinoTerminal arduino = new iArduinoTerminal(board.link, false))
            {
                // Any first report is enough; the options below show up in its fields.
                tickUntil(arduino, () => true);
                Assert.Equal(ArduinoModels.MEGA328, arduino.model);
                Assert.Equal(0, arduino.protoVersion);
                Assert.True(arduino.Pins[2].millis > 0);
                // Variable a is index 0 and z is index 25; analog 0 and 5 appear on pins 14 and
                // 19.
                Assert.Equal(1234, arduino.variables[0]);
                Assert.Equal(-300, arduino.variables[25]);
                for (int pin = 14; pin <= 19; pin++)
                    Assert.Equal(PinModes.ANALOG, arduino.Pins[pin].mode);
                Assert.Equal(100, arduino.Pins[14].Input);
                Assert.Equal(1023, arduino.Pins[19].Input);
                Assert.Equal(PinModes.INPUT, arduino.Pins[3].mode);
                // --high 3 drives pin 3 high, while untouched pin 2 reads 0.
                Assert.Equal(1, arduino.Pins[3].Input);
                Assert.Equal(0, arduino.Pins[2].Input);
            }
        }

        [Fact]
        public void PinCommandsShowInPins()
        {
            using (Board board = new Board("--analog 1=321"))
            using (iArduinoTerminal arduino = new iArduinoTerminal(board.link, false))
            {
                tickUntil(arduino, () => true);
                // All commands are queued before one tick loop; it waits on the last two, then
                // checks the earlier ones.
                arduino.pinMode(13, PinModes.OUTPUT);
                arduino.digitalWrite(13, 1);
                arduino.analogWrite(5, 77);
                arduino.pinMode(9, PinModes.SERVO);
                arduino.ServoWrite(9, 45);
                arduino.pinMode(15, PinModes.OUTPUT);
                tickUntil(arduino, () => arduino.Pins[15].mode == PinModes.OUTPUT && arduino.Pins[9].Output == 45);
                Assert.Equal(PinModes.OUTPUT, arduino.Pins[13].mode);
                Assert.Equal(1, arduino.Pins[13].Output);
                // analogWrite alone puts pin 5 in PWM mode, without a pinMode call.
                Assert.Equal(PinModes.PWM, arduino.Pins[5].mode);
                Assert.Equal(77, arduino.Pins[5].Output);
                Assert.Equal(PinModes.SERVO, arduino.Pins[9].mode);

                arduino.pinMode(15, PinModes.ANALOG);
                tickUntil(arduino, () => arduino.Pins[15].mode == PinModes.ANALOG);
                // The reading given for analog 1 shows on pin 15 once it is switched to analog.
                Assert.Equal(321, arduino.Pins[15].Input);
            }
        }

        [Fact]
        public void MonitorsLeonard()
        {
            using (Board board = new Board("--leonard --analog 6=600"))
            using (iArduinoTerminal arduino = new iArduinoTerminal(board.link, false))
            {
                // Waits on the model, not just the first update.
                tickUntil(arduino, () => arduino.model == ArduinoModels.LEONARD);
                Assert.Equal(1, arduino.protoVersion);
                Assert.Equal(PinModes.INPUT, arduino.Pins[4].mode);

                // Pins 2, 14 and 7 are written in one burst before the analog switch that the loop
                // waits on.
                int[] pins = { 2, 14, 7 };
                foreach (int pin in pins)
                {
                    arduino.pinMode(pin, PinModes.OUTPUT);
                    arduino.digitalWrite(pin, 1);
                }
                arduino.pinMode(4, PinModes.ANALOG);
                tickUntil(arduino, () => arduino.Pins[4].mode == PinModes.ANALOG);
                foreach (int pin in pins)
                {
                    Assert.Equal(PinModes.OUTPUT, arduino.Pins[pin].mode);
                    Assert.Equal(1, arduino.Pins[pin].Output);
                }
                Assert.Equal(600, arduino.Pins[4].Input);
            }
        }

        [Fact]
        public void TerminalTextAndProgram()
        {
            string program = Path.GetTempFileName();
            File.WriteAllText(program, "a = 1\nprint a\ngoto 10\n");
            using (Board board = new Board("--program " + program))
            using (iArduinoTerminal arduino = new iArduinoTerminal(board.link, false))
            {
                tickUntil(arduino, () => true);
                arduino.serialWrite(Encoding.ASCII.GetBytes("hello"), 5);
                // A program-listing request written raw, next to plain text that the board returns
                // as loose text.
                arduino.serialWrite(new byte[] { 127, (byte)iArduinoCmd.REPORT_PROG_LIST }, 2);
                // Waits for the listing, a highlighted line and all five characters of text.
                tickUntil(arduino, () => arduino.arduinoProgList != null && arduino.progL > 0 && text.Length >= 5);
                // One more update so any stray text would land in text before the exact
                // comparison.
                tickUntil(arduino, () => true);
                Assert.Equal("hello", text.ToString());
                Assert.Equal("a = 1\nprint a\ngoto 10\n", arduino.arduinoProgList);
                // The highlight must cover exactly one line of the program.
                Assert.Contains(arduino.arduinoProgList.Substring(arduino.progS, arduino.progL), new[] { "a = 1", "print a", "goto 10" });
            }
            File.Delete(program);
        }

        [Fact]
        public void FrameCutShortIsDroppedAndDisconnectReturns()
        {
            using (Board board = new Board("--stall"))
            {
                // The board is killed at the end of the using, which frees a receiver stuck in the
                // cut frame, so a failing run ends too.
                iArduinoTerminal arduino = new iArduinoTerminal(board.link, false);
                // Ticking and Dispose run on another task so a hung receiver fails the test after
                // 30 s instead of blocking it.
                Task window = Task.Run(() =>
                {
                    tickUntil(arduino, () => arduino.Pins[2].millis > 0);
                    arduino.Dispose();
                });
                Assert.True(window.Wait(30000), "the receiver hung on the cut frame");
            }
        }

        [Fact]
        public void MonitoringOffSendsOnlyQueuedCommands()
        {
            using (Board board = new Board(""))
            using (iArduinoTerminal arduino = new iArduinoTerminal(board.link, false))
            {
                tickUntil(arduino, () => true);
                arduino.setmonOff(true);
                // Counted after monitoring is off, so the one queued command is the only traffic
                // left.
                int sent = arduino.txbytes;
                arduino.digitalWrite(13, 1);
                for (int i = 0; i < 300; i++)
                {
                    Thread.Sleep(10);
                    // About 3 s of ticks with no update, since no reports are requested.
                    Assert.False(arduino.timer1_Tick(null, EventArgs.Empty));
                }
                // The 4 bytes are exactly one command frame.
                Assert.Equal(sent + 4, arduino.txbytes);
            }
        }
    }
}
