namespace arduinoMonitor
{
    // State of one board pin, filled by iArduinoTerminal.timer1_Tick from the latest reports.
    public class PinClass
    {
        public PinModes mode;
        public int Input;
        public int Output;
        public uint millis;
    }
}
