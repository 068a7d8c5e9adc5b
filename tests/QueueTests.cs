/*
 * Checks the frames queued in byte2send without a port, and what happens when the 2048-byte queue
 * is full. Each command is 4 bytes, so last reads the newest frame from the queue's end.
 */
namespace arduinoMonitor
{
    using Xunit;

    // Commands queue in byte2send even on a terminal made without a port.
    public class QueueTests
    {
        static byte[] last(iArduinoTerminal arduino)
        {
            byte[] command = new byte[4];
            System.Array.Copy(arduino.byte2send.buf, arduino.byte2send.len - 4, command, 0, 4);
            return command;
        }

        [Fact]
        public void WritesClampTheirValues()
        {
            iArduinoTerminal arduino = new iArduinoTerminal("", false);
            arduino.analogWrite(5, 300);
            // Analog values clamp to 0..255, servo values to 0..180 with pin 9 sent as 7, and
            // digital values to 1.
            Assert.Equal(new byte[] { 127, 18, 5, 255 }, last(arduino));
            arduino.analogWrite(5, -5);
            Assert.Equal(new byte[] { 127, 18, 5, 0 }, last(arduino));
            arduino.ServoWrite(9, 200);
            Assert.Equal(new byte[] { 127, 19, 7, 180 }, last(arduino));
            arduino.digitalWrite(13, 7);
            Assert.Equal(new byte[] { 127, 17, 13, 1 }, last(arduino));
        }

        [Fact]
        public void FullQueueIsEmptiedOrKeptByCommand()
        {
            iArduinoTerminal arduino = new iArduinoTerminal("", false);
            int full = arduino.byte2send.buf.Length;
            Assert.Equal(2048, full);

            // Marks the queue full without writing bytes.
            arduino.byte2send.len = full;
            arduino.pinMode(13, PinModes.OUTPUT);
            // A full queue is emptied, and only this frame remains.
            Assert.Equal(new byte[] { 127, 16, 13, 1 }, last(arduino));
            Assert.Equal(4, arduino.byte2send.len);

            arduino.byte2send.len = full;
            arduino.digitalWrite(13, 0);
            Assert.Equal(4, arduino.byte2send.len);

            arduino.byte2send.len = full;
            arduino.ServoAttach(9);
            Assert.Equal(new byte[] { 127, 20, 7, 9 }, last(arduino));
            Assert.Equal(4, arduino.byte2send.len);

            arduino.byte2send.len = full;
            arduino.analogWrite(5, 10);
            // These two are dropped on a full queue, so the length is unchanged and the old attach
            // frame still sits at the start.
            arduino.ServoWrite(9, 10);
            Assert.Equal(full, arduino.byte2send.len);
            Assert.Equal((byte)iArduinoCmd.ATTACH_SERVO, arduino.byte2send.buf[1]);
        }
    }
}
