namespace arduinoMonitor
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.portLabel = new System.Windows.Forms.Label();
            this.portBox = new System.Windows.Forms.ComboBox();
            this.resetCheck = new System.Windows.Forms.CheckBox();
            this.connectButton = new System.Windows.Forms.Button();
            this.disconnectButton = new System.Windows.Forms.Button();
            this.resetButton = new System.Windows.Forms.Button();
            this.monitorCheck = new System.Windows.Forms.CheckBox();
            this.statusLabel = new System.Windows.Forms.Label();
            this.pinList = new System.Windows.Forms.ListView();
            this.pinColumn = new System.Windows.Forms.ColumnHeader();
            this.modeColumn = new System.Windows.Forms.ColumnHeader();
            this.valueColumn = new System.Windows.Forms.ColumnHeader();
            this.varList = new System.Windows.Forms.ListView();
            this.varColumn = new System.Windows.Forms.ColumnHeader();
            this.varValueColumn = new System.Windows.Forms.ColumnHeader();
            this.progBox = new System.Windows.Forms.TextBox();
            this.listButton = new System.Windows.Forms.Button();
            this.termBox = new System.Windows.Forms.TextBox();
            this.termInput = new System.Windows.Forms.TextBox();
            this.pinLabel = new System.Windows.Forms.Label();
            this.pinNumber = new System.Windows.Forms.NumericUpDown();
            this.modeBox = new System.Windows.Forms.ComboBox();
            this.setModeButton = new System.Windows.Forms.Button();
            this.valueLabel = new System.Windows.Forms.Label();
            this.valueNumber = new System.Windows.Forms.NumericUpDown();
            this.digitalButton = new System.Windows.Forms.Button();
            this.analogButton = new System.Windows.Forms.Button();
            this.servoButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pinNumber)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.valueNumber)).BeginInit();
            this.SuspendLayout();
            //
            // timer1
            //
            this.timer1.Interval = 10;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            //
            // port row
            //
            this.portLabel.Location = new System.Drawing.Point(12, 15);
            this.portLabel.Size = new System.Drawing.Size(35, 20);
            this.portLabel.Text = "Port";
            this.portBox.Location = new System.Drawing.Point(50, 12);
            this.portBox.Size = new System.Drawing.Size(160, 21);
            this.resetCheck.Location = new System.Drawing.Point(220, 12);
            this.resetCheck.Size = new System.Drawing.Size(130, 21);
            this.resetCheck.Text = "Reset on connect";
            this.connectButton.Location = new System.Drawing.Point(360, 10);
            this.connectButton.Size = new System.Drawing.Size(80, 25);
            this.connectButton.Text = "Connect";
            this.connectButton.Click += new System.EventHandler(this.connectButton_Click);
            this.disconnectButton.Location = new System.Drawing.Point(445, 10);
            this.disconnectButton.Size = new System.Drawing.Size(80, 25);
            this.disconnectButton.Text = "Disconnect";
            this.disconnectButton.Click += new System.EventHandler(this.disconnectButton_Click);
            this.resetButton.Location = new System.Drawing.Point(530, 10);
            this.resetButton.Size = new System.Drawing.Size(80, 25);
            this.resetButton.Text = "Reset";
            this.resetButton.Click += new System.EventHandler(this.resetButton_Click);
            this.monitorCheck.Checked = true;
            this.monitorCheck.Location = new System.Drawing.Point(620, 12);
            this.monitorCheck.Size = new System.Drawing.Size(80, 21);
            this.monitorCheck.Text = "Monitor";
            this.monitorCheck.CheckedChanged += new System.EventHandler(this.monitorCheck_CheckedChanged);
            //
            // statusLabel
            //
            this.statusLabel.Location = new System.Drawing.Point(12, 42);
            this.statusLabel.Size = new System.Drawing.Size(868, 20);
            this.statusLabel.Text = "Not connected";
            //
            // pinList
            //
            this.pinList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.pinColumn, this.modeColumn, this.valueColumn });
            this.pinList.Location = new System.Drawing.Point(12, 70);
            this.pinList.Size = new System.Drawing.Size(230, 400);
            this.pinList.View = System.Windows.Forms.View.Details;
            this.pinColumn.Text = "Pin";
            this.pinColumn.Width = 50;
            this.modeColumn.Text = "Mode";
            this.modeColumn.Width = 90;
            this.valueColumn.Text = "Value";
            this.valueColumn.Width = 70;
            //
            // varList
            //
            this.varList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.varColumn, this.varValueColumn });
            this.varList.Location = new System.Drawing.Point(250, 70);
            this.varList.Size = new System.Drawing.Size(130, 400);
            this.varList.View = System.Windows.Forms.View.Details;
            this.varColumn.Text = "Var";
            this.varColumn.Width = 45;
            this.varValueColumn.Text = "Value";
            this.varValueColumn.Width = 65;
            //
            // program
            //
            this.progBox.HideSelection = false;
            this.progBox.Location = new System.Drawing.Point(390, 70);
            this.progBox.Multiline = true;
            this.progBox.ReadOnly = true;
            this.progBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.progBox.Size = new System.Drawing.Size(240, 370);
            this.listButton.Location = new System.Drawing.Point(390, 445);
            this.listButton.Size = new System.Drawing.Size(80, 25);
            this.listButton.Text = "List";
            this.listButton.Click += new System.EventHandler(this.listButton_Click);
            //
            // terminal
            //
            this.termBox.Location = new System.Drawing.Point(640, 70);
            this.termBox.Multiline = true;
            this.termBox.ReadOnly = true;
            this.termBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.termBox.Size = new System.Drawing.Size(240, 370);
            this.termInput.Location = new System.Drawing.Point(640, 447);
            this.termInput.Size = new System.Drawing.Size(240, 21);
            this.termInput.KeyDown += new System.Windows.Forms.KeyEventHandler(this.termInput_KeyDown);
            //
            // pin control
            //
            this.pinLabel.Location = new System.Drawing.Point(12, 483);
            this.pinLabel.Size = new System.Drawing.Size(30, 20);
            this.pinLabel.Text = "Pin";
            this.pinNumber.Location = new System.Drawing.Point(45, 480);
            this.pinNumber.Maximum = new decimal(19);
            this.pinNumber.Minimum = new decimal(2);
            this.pinNumber.Size = new System.Drawing.Size(60, 21);
            this.pinNumber.Value = new decimal(13);
            this.modeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.modeBox.Location = new System.Drawing.Point(115, 480);
            this.modeBox.Size = new System.Drawing.Size(100, 21);
            this.setModeButton.Location = new System.Drawing.Point(220, 478);
            this.setModeButton.Size = new System.Drawing.Size(80, 25);
            this.setModeButton.Text = "Set mode";
            this.setModeButton.Click += new System.EventHandler(this.setModeButton_Click);
            this.valueLabel.Location = new System.Drawing.Point(310, 483);
            this.valueLabel.Size = new System.Drawing.Size(40, 20);
            this.valueLabel.Text = "Value";
            this.valueNumber.Location = new System.Drawing.Point(355, 480);
            this.valueNumber.Maximum = new decimal(32767);
            this.valueNumber.Minimum = new decimal(-32768);
            this.valueNumber.Size = new System.Drawing.Size(70, 21);
            this.digitalButton.Location = new System.Drawing.Point(430, 478);
            this.digitalButton.Size = new System.Drawing.Size(100, 25);
            this.digitalButton.Text = "digitalWrite";
            this.digitalButton.Click += new System.EventHandler(this.digitalButton_Click);
            this.analogButton.Location = new System.Drawing.Point(535, 478);
            this.analogButton.Size = new System.Drawing.Size(100, 25);
            this.analogButton.Text = "analogWrite";
            this.analogButton.Click += new System.EventHandler(this.analogButton_Click);
            this.servoButton.Location = new System.Drawing.Point(640, 478);
            this.servoButton.Size = new System.Drawing.Size(100, 25);
            this.servoButton.Text = "ServoWrite";
            this.servoButton.Click += new System.EventHandler(this.servoButton_Click);
            //
            // Form1
            //
            this.ClientSize = new System.Drawing.Size(892, 515);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.portLabel, this.portBox, this.resetCheck, this.connectButton, this.disconnectButton,
                this.resetButton, this.monitorCheck, this.statusLabel, this.pinList, this.varList,
                this.progBox, this.listButton, this.termBox, this.termInput, this.pinLabel, this.pinNumber,
                this.modeBox, this.setModeButton, this.valueLabel, this.valueNumber, this.digitalButton,
                this.analogButton, this.servoButton });
            this.Text = "arduinoMonitor";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pinNumber)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.valueNumber)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label portLabel;
        private System.Windows.Forms.ComboBox portBox;
        private System.Windows.Forms.CheckBox resetCheck;
        private System.Windows.Forms.Button connectButton;
        private System.Windows.Forms.Button disconnectButton;
        private System.Windows.Forms.Button resetButton;
        private System.Windows.Forms.CheckBox monitorCheck;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.ListView pinList;
        private System.Windows.Forms.ColumnHeader pinColumn;
        private System.Windows.Forms.ColumnHeader modeColumn;
        private System.Windows.Forms.ColumnHeader valueColumn;
        private System.Windows.Forms.ListView varList;
        private System.Windows.Forms.ColumnHeader varColumn;
        private System.Windows.Forms.ColumnHeader varValueColumn;
        private System.Windows.Forms.TextBox progBox;
        private System.Windows.Forms.Button listButton;
        private System.Windows.Forms.TextBox termBox;
        private System.Windows.Forms.TextBox termInput;
        private System.Windows.Forms.Label pinLabel;
        private System.Windows.Forms.NumericUpDown pinNumber;
        private System.Windows.Forms.ComboBox modeBox;
        private System.Windows.Forms.Button setModeButton;
        private System.Windows.Forms.Label valueLabel;
        private System.Windows.Forms.NumericUpDown valueNumber;
        private System.Windows.Forms.Button digitalButton;
        private System.Windows.Forms.Button analogButton;
        private System.Windows.Forms.Button servoButton;
    }
}
