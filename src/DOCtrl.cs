/*
 * A WinForms user control that shows and drives a module's digital output channels through the CIO
 * object passed to its constructor. InitDO builds one checkbox per channel, in rows of eight, and
 * adds extra controls depending on gIO.module.ID. Clicking a checkbox writes the output. UpdateDO
 * reads the outputs back and refreshes the checkboxes and value labels. The two value buttons pack
 * the current doBit pattern into a word and store it as the power-on or safe value. The activated
 * flag is cleared while the code itself sets the enable checkbox or the PWM combos, so their
 * change handlers do not send those selections back to the device.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using EldaNix;

namespace LANNOTRA
{
	/// <summary>
	/// Summary description for DOCtrl.
	/// </summary>
	public class DOCtrl : UserControl
	{
        private System.Windows.Forms.Label lbDOStatus;
        private System.Windows.Forms.RadioButton rdo_SA;
        private System.Windows.Forms.RadioButton rdo_PO;
        private System.Windows.Forms.RadioButton rdo_DO;
        private System.Windows.Forms.Button btnSafeValue;
        private System.Windows.Forms.Button btnPowerOn;
        private System.Windows.Forms.CheckBox ckEnablePowerON;
        private System.Windows.Forms.Label lbPWMMode;
        private System.Windows.Forms.ComboBox cboGroup0;
        private System.Windows.Forms.ComboBox cboGroup1;
        private System.Windows.Forms.Label lbDOHex;
        private System.Windows.Forms.Label lbDODeci;
        private System.Windows.Forms.Label lbPowerOn;
        private System.Windows.Forms.Label lbSafe;
        private System.Windows.Forms.Label lbPowerHex;
        private System.Windows.Forms.Label lbSafeHex;
        private System.Windows.Forms.Label lbPowerDeci;
        private System.Windows.Forms.Label lbSafeDeci;
        private System.Windows.Forms.Label lbDOBit;

        /// <summary>
        /// Connection and module descriptor used by every read and write; DOCh reads its channel
        /// count, so it must be assigned before any per-channel array is sized.
        /// </summary>
        private CIO gIO;
        /// <summary>
        /// One checkbox per output channel, indexed by channel number; each Tag holds the same
        /// index so the shared click handler can find its channel.
        /// </summary>
        private CheckBox[] btnDO;
        /// <summary>
        /// Wiring status labels, one under each channel; created only for module ID "7046" and null
        /// otherwise.
        /// </summary>
        private Label[] lbOffline;
        /// <summary>
        /// Current output pattern, one byte (0 or 1) per channel; set by clicks, replaced by each
        /// successful read in UpdateDO, and packed into a word by the power-on and safe buttons.
        /// </summary>
        private byte[] doBit;

        private Color offColor;
        private Color onColor;
        private Color offForeColor;
        private Color onForeColor;
        private uint powerONValue = 0;
        /// <summary>
        /// Per-channel power-on bits for the "7024U" path; SetPowerOnSafeValue packs them, together
        /// with safeBit, into the words it sends.
        /// </summary>
        public byte[] powerOnBit;
        public byte[] safeBit;

        private System.ComponentModel.Container components = null;
        public string assemName = String.Empty;
        public string assemVer = String.Empty;
        public string protoVer = String.Empty;
        /// <summary>
        /// When true, UpdateDO displays OffLineDO instead of reading the outputs from the device.
        /// </summary>
        private bool OffLineFlag = false;
        private bool hasSafeValue = true;
        /// <summary>
        /// Gate for the enable-checkbox and PWM combo handlers; false while code sets those
        /// controls, so programmatic changes are not written back.
        /// </summary>
        private bool activated = false;
        /// <summary>
        /// Output word shown in offline mode; seeded from the power-on value in InitDO and replaced
        /// on each click that writes the whole word.
        /// </summary>
        private uint OffLineDO = 0;
        private uint safeValue = 0;
        /// <summary>
        /// Set by EnableAlarmLock when any channel is locked; UpdateDO then disables the power-on
        /// and safe buttons.
        /// </summary>
        private bool lockOutput = false;

        public DOCtrl(CIO io, bool ifOffline)
		{
            //
            // 取得 Assembly Name和Version
            //
            Assembly ass = Assembly.GetExecutingAssembly();
            AssemblyName assName = ass.GetName();
            this.assemName = assName.Name;
            this.assemVer = assName.Version.ToString();
			InitializeComponent();
            onColor = Color.Red;
            onForeColor = Color.DimGray;
            offColor = Color.FromArgb(64, 0, 0);
            offForeColor = Color.LightGray;
			// gIO is assigned before the arrays below because DOCh reads gIO.module.doCh.
			gIO = io;
            this.OffLineFlag = ifOffline;
            btnDO = new CheckBox[DOCh];
            doBit = new byte[DOCh];
			InitDO();
            activated = true;
		}
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
                {
                    components.Dispose();
                }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbDOStatus = new System.Windows.Forms.Label();
            this.rdo_SA = new System.Windows.Forms.RadioButton();
            this.rdo_PO = new System.Windows.Forms.RadioButton();
            this.rdo_DO = new System.Windows.Forms.RadioButton();
            this.btnSafeValue = new System.Windows.Forms.Button();
            this.btnPowerOn = new System.Windows.Forms.Button();
            this.ckEnablePowerON = new System.Windows.Forms.CheckBox();
            this.lbPWMMode = new System.Windows.Forms.Label();
            this.cboGroup0 = new System.Windows.Forms.ComboBox();
            this.cboGroup1 = new System.Windows.Forms.ComboBox();
            this.lbDOHex = new System.Windows.Forms.Label();
            this.lbDODeci = new System.Windows.Forms.Label();
            this.lbPowerOn = new System.Windows.Forms.Label();
            this.lbSafe = new System.Windows.Forms.Label();
            this.lbPowerHex = new System.Windows.Forms.Label();
            this.lbSafeHex = new System.Windows.Forms.Label();
            this.lbPowerDeci = new System.Windows.Forms.Label();
            this.lbSafeDeci = new System.Windows.Forms.Label();
            this.lbDOBit = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lbDOStatus
            // 
            this.lbDOStatus.Font = new System.Drawing.Font("Tahoma", 11F);
            this.lbDOStatus.Location = new System.Drawing.Point(6, 67);
            this.lbDOStatus.Name = "lbDOStatus";
            this.lbDOStatus.Size = new System.Drawing.Size(113, 23);
            this.lbDOStatus.Text = "DO Value";
            // 
            // rdo_SA
            // 
            this.rdo_SA.Location = new System.Drawing.Point(502, 260);
            this.rdo_SA.Name = "rdo_SA";
            this.rdo_SA.Size = new System.Drawing.Size(165, 23);
            this.rdo_SA.TabIndex = 80;
            this.rdo_SA.Text = "Read Safe Value";
            this.rdo_SA.Visible = false;
            // 
            // rdo_PO
            // 
            this.rdo_PO.Location = new System.Drawing.Point(502, 241);
            this.rdo_PO.Name = "rdo_PO";
            this.rdo_PO.Size = new System.Drawing.Size(165, 19);
            this.rdo_PO.TabIndex = 79;
            this.rdo_PO.Text = "Read Power ON Value";
            this.rdo_PO.Visible = false;
            // 
            // rdo_DO
            // 
            this.rdo_DO.Checked = true;
            this.rdo_DO.Location = new System.Drawing.Point(511, 222);
            this.rdo_DO.Name = "rdo_DO";
            this.rdo_DO.Size = new System.Drawing.Size(84, 20);
            this.rdo_DO.TabIndex = 78;
            this.rdo_DO.Text = "Read DO";
            this.rdo_DO.Visible = false;
            // 
            // btnSafeValue
            // 
            this.btnSafeValue.Location = new System.Drawing.Point(6, 254);
            this.btnSafeValue.Name = "btnSafeValue";
            this.btnSafeValue.Size = new System.Drawing.Size(194, 26);
            this.btnSafeValue.TabIndex = 77;
            this.btnSafeValue.Text = "Set DO As Safe Value";
            this.btnSafeValue.Click += new System.EventHandler(this.btnSafeValue_Click);
            // 
            // btnPowerOn
            // 
            this.btnPowerOn.Location = new System.Drawing.Point(6, 222);
            this.btnPowerOn.Name = "btnPowerOn";
            this.btnPowerOn.Size = new System.Drawing.Size(194, 26);
            this.btnPowerOn.TabIndex = 76;
            this.btnPowerOn.Text = "Set DO As Power On Value";
            this.btnPowerOn.Click += new System.EventHandler(this.btnPowerOn_Click);
            // 
            // ckEnablePowerON
            // 
            this.ckEnablePowerON.Location = new System.Drawing.Point(3, 195);
            this.ckEnablePowerON.Name = "ckEnablePowerON";
            this.ckEnablePowerON.Size = new System.Drawing.Size(173, 23);
            this.ckEnablePowerON.TabIndex = 81;
            this.ckEnablePowerON.Text = "Enable Power On Value";
            this.ckEnablePowerON.Visible = false;
            this.ckEnablePowerON.CheckStateChanged += new System.EventHandler(this.ckEnablePowerON_CheckStateChanged);
            // 
            // lbPWMMode
            // 
            this.lbPWMMode.Font = new System.Drawing.Font("Tahoma", 11F);
            this.lbPWMMode.Location = new System.Drawing.Point(439, 17);
            this.lbPWMMode.Name = "lbPWMMode";
            this.lbPWMMode.Size = new System.Drawing.Size(110, 23);
            this.lbPWMMode.Text = "PWM/Duty%";
            this.lbPWMMode.Visible = false;
            // 
            // cboGroup0
            // 
            this.cboGroup0.Items.Add("[0]:Normal");
            this.cboGroup0.Items.Add("[1]12.5KHz/12.5%");
            this.cboGroup0.Items.Add("[2]25KHz/25%");
            this.cboGroup0.Items.Add("[3]50KHz/37.5%");
            this.cboGroup0.Items.Add("[4]50KHz/50%");
            this.cboGroup0.Items.Add("[5]50KHz/62.5%");
            this.cboGroup0.Items.Add("[6]50KHz/75%");
            this.cboGroup0.Items.Add("[7]50KHz/87.5%");
            this.cboGroup0.Location = new System.Drawing.Point(428, 35);
            this.cboGroup0.Name = "cboGroup0";
            this.cboGroup0.Size = new System.Drawing.Size(121, 23);
            this.cboGroup0.TabIndex = 85;
            this.cboGroup0.Tag = "0";
            this.cboGroup0.Visible = false;
            this.cboGroup0.SelectedIndexChanged += new System.EventHandler(this.SetPWMMode);
            // 
            // cboGroup1
            // 
            this.cboGroup1.Items.Add("[0]:Normal");
            this.cboGroup1.Items.Add("[1]12.5KHz/12.5%");
            this.cboGroup1.Items.Add("[2]25KHz/25%");
            this.cboGroup1.Items.Add("[3]50KHz/37.5%");
            this.cboGroup1.Items.Add("[4]50KHz/50%");
            this.cboGroup1.Items.Add("[5]50KHz/62.5%");
            this.cboGroup1.Items.Add("[6]50KHz/75%");
            this.cboGroup1.Items.Add("[7]50KHz/87.5%");
            this.cboGroup1.Location = new System.Drawing.Point(428, 91);
            this.cboGroup1.Name = "cboGroup1";
            this.cboGroup1.Size = new System.Drawing.Size(121, 23);
            this.cboGroup1.TabIndex = 86;
            this.cboGroup1.Tag = "1";
            this.cboGroup1.Visible = false;
            this.cboGroup1.SelectedIndexChanged += new System.EventHandler(this.SetPWMMode);
            // 
            // lbDOHex
            // 
            this.lbDOHex.BackColor = System.Drawing.Color.DimGray;
            this.lbDOHex.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.lbDOHex.ForeColor = System.Drawing.Color.White;
            this.lbDOHex.Location = new System.Drawing.Point(150, 67);
            this.lbDOHex.Name = "lbDOHex";
            this.lbDOHex.Size = new System.Drawing.Size(129, 21);
            this.lbDOHex.Text = "0x0";
            this.lbDOHex.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lbDODeci
            // 
            this.lbDODeci.BackColor = System.Drawing.Color.DimGray;
            this.lbDODeci.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.lbDODeci.ForeColor = System.Drawing.Color.White;
            this.lbDODeci.Location = new System.Drawing.Point(298, 67);
            this.lbDODeci.Name = "lbDODeci";
            this.lbDODeci.Size = new System.Drawing.Size(126, 21);
            this.lbDODeci.Text = "0";
            this.lbDODeci.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lbPowerOn
            // 
            this.lbPowerOn.Font = new System.Drawing.Font("Tahoma", 11F);
            this.lbPowerOn.Location = new System.Drawing.Point(6, 7);
            this.lbPowerOn.Name = "lbPowerOn";
            this.lbPowerOn.Size = new System.Drawing.Size(127, 18);
            this.lbPowerOn.Text = "Power On Value";
            // 
            // lbSafe
            // 
            this.lbSafe.Font = new System.Drawing.Font("Tahoma", 11F);
            this.lbSafe.Location = new System.Drawing.Point(6, 34);
            this.lbSafe.Name = "lbSafe";
            this.lbSafe.Size = new System.Drawing.Size(113, 20);
            this.lbSafe.Text = "Safe Value";
            // 
            // lbPowerHex
            // 
            this.lbPowerHex.BackColor = System.Drawing.Color.DimGray;
            this.lbPowerHex.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.lbPowerHex.ForeColor = System.Drawing.Color.White;
            this.lbPowerHex.Location = new System.Drawing.Point(150, 5);
            this.lbPowerHex.Name = "lbPowerHex";
            this.lbPowerHex.Size = new System.Drawing.Size(129, 21);
            this.lbPowerHex.Text = "0x0";
            this.lbPowerHex.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lbSafeHex
            // 
            this.lbSafeHex.BackColor = System.Drawing.Color.DimGray;
            this.lbSafeHex.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.lbSafeHex.ForeColor = System.Drawing.Color.White;
            this.lbSafeHex.Location = new System.Drawing.Point(150, 32);
            this.lbSafeHex.Name = "lbSafeHex";
            this.lbSafeHex.Size = new System.Drawing.Size(129, 21);
            this.lbSafeHex.Text = "0x0";
            this.lbSafeHex.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lbPowerDeci
            // 
            this.lbPowerDeci.BackColor = System.Drawing.Color.DimGray;
            this.lbPowerDeci.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.lbPowerDeci.ForeColor = System.Drawing.Color.White;
            this.lbPowerDeci.Location = new System.Drawing.Point(298, 5);
            this.lbPowerDeci.Name = "lbPowerDeci";
            this.lbPowerDeci.Size = new System.Drawing.Size(126, 21);
            this.lbPowerDeci.Text = "0";
            this.lbPowerDeci.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lbSafeDeci
            // 
            this.lbSafeDeci.BackColor = System.Drawing.Color.DimGray;
            this.lbSafeDeci.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.lbSafeDeci.ForeColor = System.Drawing.Color.White;
            this.lbSafeDeci.Location = new System.Drawing.Point(298, 32);
            this.lbSafeDeci.Name = "lbSafeDeci";
            this.lbSafeDeci.Size = new System.Drawing.Size(126, 21);
            this.lbSafeDeci.Text = "0";
            this.lbSafeDeci.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lbDOBit
            // 
            this.lbDOBit.Font = new System.Drawing.Font("Tahoma", 11F);
            this.lbDOBit.Location = new System.Drawing.Point(4, 92);
            this.lbDOBit.Name = "lbDOBit";
            this.lbDOBit.Size = new System.Drawing.Size(113, 23);
            this.lbDOBit.Text = "DO Bit Status";
            // 
            // DOCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.lbDOBit);
            this.Controls.Add(this.lbSafeDeci);
            this.Controls.Add(this.lbPowerDeci);
            this.Controls.Add(this.lbSafeHex);
            this.Controls.Add(this.lbPowerHex);
            this.Controls.Add(this.lbSafe);
            this.Controls.Add(this.lbPowerOn);
            this.Controls.Add(this.lbDODeci);
            this.Controls.Add(this.lbDOHex);
            this.Controls.Add(this.cboGroup1);
            this.Controls.Add(this.cboGroup0);
            this.Controls.Add(this.lbPWMMode);
            this.Controls.Add(this.ckEnablePowerON);
            this.Controls.Add(this.lbDOStatus);
            this.Controls.Add(this.rdo_SA);
            this.Controls.Add(this.rdo_PO);
            this.Controls.Add(this.rdo_DO);
            this.Controls.Add(this.btnSafeValue);
            this.Controls.Add(this.btnPowerOn);
            this.Name = "DOCtrl";
            this.Size = new System.Drawing.Size(552, 289);
            this.ResumeLayout(false);
        }
        #endregion
	
		#region DO Control
		/// <summary>
		/// Builds the channel checkboxes and module-specific extras, stacks the buttons below the
		/// grid, sizes the control to fit, then loads the power-on and safe values. Any exception
		/// is reported through EventCenter and leaves the control partly built.
		/// </summary>
		private void InitDO()
		{
			try
			{
				// Each checkbox is 65 px wide and width is the 15 px gap after it, so columns are
				// 80 px apart, starting 20 px from the left.
				int startX = 20;
                int width = 15;
                int height = 22;

                // Module ID "7046" gets PWM mode selectors and a wiring status label under each
                // channel.
                if (gIO.module.ID == "7046")
                {
                    lbPWMMode.Visible = true;
                    cboGroup0.Visible = true;
                    cboGroup1.Visible = true;

                    lbOffline = new Label[DOCh];
                }

                btnDO = new CheckBox[DOCh];
                // powerOnBit and safeBit are sized to the channel count here; the "7024U" path
                // writes into them later.
                powerOnBit = new byte[DOCh];
                safeBit = new byte[DOCh];
                
                for (int i = 0; i < DOCh; i++)
				{			
					btnDO[i] = new CheckBox();					
					btnDO[i].Width = 65;
					btnDO[i].Height = height;
					btnDO[i].Name = "DO" + i;
					btnDO[i].Text = "CH:" + i.ToString("D2");
					btnDO[i].Tag = i;
                    btnDO[i].ForeColor = Color.Black;

                    if (gIO.module.ID == "7046")
                    {
                        // Channel i sits in column i % 8 and row i / 8. For example, channel 10
                        // lands at x = 20 + 2*80 = 180 and, with lbDOBit.Top of 92, y = 92 + 30 +
                        // 80 = 202. The taller 80 px row leaves room for the wiring label.
                        btnDO[i].Location = new Point(startX + (i % 8) * (btnDO[i].Width + width), 30 + lbDOBit.Top + (i / 8) * 80);
                    }
                    else
                    {
                        // Other modules use a 30 px row pitch.
                        btnDO[i].Location = new Point(startX + (i % 8) * (btnDO[i].Width + width), 30 + lbDOBit.Top + (i / 8) * 30);
                    }
					btnDO[i].Click += new EventHandler(DOButtonHandler);
					this.Controls.Add(btnDO[i]);

                    if (gIO.module.ID == "7046")
                    {
                        lbOffline[i] = new Label();
                        lbOffline[i].Width = 65;
                        lbOffline[i].Height = height;
                        lbOffline[i].Name = "DO" + i;
                        lbOffline[i].Text = "Open";
                        lbOffline[i].Tag = i;
                        lbOffline[i].ForeColor = Color.Black;
                        // The wiring label sits 30 px below its checkbox, inside the 80 px row.
                        lbOffline[i].Location = new Point(startX + (i % 8) * (btnDO[i].Width + width), 30 + btnDO[i].Top);
                        this.Controls.Add(lbOffline[i]);
                    }
                }

                if (gIO.module.ID == "7046")
                {
                    
                    // The mode label sits 50 px right of the last channel. The group 0 combo
                    // aligns with the row of channel doCh/2 - 1 and group 1 with the last
                    // channel's row; with 16 channels these are channels 7 and 15, rows 0 and 1.
                    lbPWMMode.Location = new Point(btnDO[gIO.module.doCh - 1].Left + 50, this.lbDOStatus.Top);
                    cboGroup0.Location = new Point(lbPWMMode.Left, btnDO[gIO.module.doCh / 2 - 1].Top);
                    cboGroup1.Location = new Point(lbPWMMode.Left,btnDO[gIO.module.doCh - 1].Top);

                    // GetPWMMode clears activated while it sets the combos, so SetPWMMode does not
                    // write the read values back.
                    GetPWMMode();
                }

                // The power-on enable checkbox is offered only for remote8K modules with outputs,
                // and its state is read from the device.
                if (gIO.module.remote8K && gIO.module.doCh > 0)
                {
                    ckEnablePowerON.Visible = true;
                    
                        Get8KDOPowerONStatus();
                    
                    // The checkbox goes 60 px below the last checkbox row, and the power-on button
                    // 40 px under that.
                    ckEnablePowerON.Location = new Point(btnDO[0].Left, btnDO[DOCh-1].Top + 60);
                    btnPowerOn.Location = new Point(btnDO[0].Left, ckEnablePowerON.Top + 40);
                }
                else
                {
                    if (gIO.module.ID == "7046")
                    {
                        // For "7046" the button goes 40 px under the last wiring label.
                        btnPowerOn.Location = new Point(btnDO[0].Left, lbOffline[DOCh - 1].Top + 40);
                    }
                    else
                    {
                        btnPowerOn.Location = new Point(btnDO[0].Left, btnDO[DOCh - 1].Top + 60);
                    }
                }

                // PIR130 hides the value buttons and mode options and disables channel 0's
                // checkbox.
                if (gIO.module.ID == "PIR130")
                {
                    btnSafeValue.Visible = false;
                    rdo_DO.Visible = false;
                    rdo_PO.Visible = false;
                    rdo_SA.Visible = false;
                    btnPowerOn.Visible = false;
                    btnDO[0].Enabled = false;
                    lbDOStatus.Text = "Relay Status";
                }
                else
                {
                    // The safe value button stacks 40 px below the power-on button.
                    btnSafeValue.Location = new Point(btnDO[0].Left, btnPowerOn.Top + 40);
                }

                if (gIO.module.ID == "LC101")
                {
                    btnSafeValue.Visible = false;
                    rdo_SA.Visible = false;
                }

                // The control is sized from the layout: height reaches 80 px past the power-on
                // button, and width ends 10 px after the last checkbox. With 8 channels the width
                // is 580 + 65 + 10 = 655.
                this.Height = btnPowerOn.Top + btnPowerOn.Height + 80;
                this.Width = btnDO[DOCh - 1].Left + btnDO[DOCh - 1].Width + 10;

                // In offline mode the displayed outputs start from the stored power-on value.
                // These locals shadow the fields, so only OffLineDO changes here.
                if (OffLineFlag)
                {
                    short cmdResult = 0;
                    uint powerONValue = 0;
                    byte[] powerOnBit = new byte[DOCh];
                    CmdDebug cmdDebug = new CmdDebug("GetDOPowerON");
                    cmdResult = DIOProtocol.GetDOPowerON(this.gIO, ref cmdDebug, ref powerONValue, powerOnBit);

                    OffLineDO = powerONValue;
                }

                // Auto-configured modules that are online get disabled power-on and safe buttons.
                if (gIO.module.autoConfig && !gIO.isOffline)
                {
                    this.btnPowerOn.Enabled = false;
                    this.btnSafeValue.Enabled = false;
                }

                // Substring(0, 2) throws for an ID shorter than two characters, which lands in the
                // catch below.
                if (gIO.module.ID.Substring(0, 2) == "XV")
                {
                    this.btnSafeValue.Visible = false;
                    this.rdo_SA.Visible = false;
                }

                LoadPO();
                LoadSafe();
			}			
			catch(Exception ex)
			{				
				EventCenter.Raise(ex.Message,"Init DO failed ");
			}	
		}

        /// <summary>
        /// Reads whether the power-on value is enabled and mirrors that into the checkbox and
        /// button. activated is false meanwhile, so setting Checked does not trigger a write from
        /// ckEnablePowerON_CheckStateChanged.
        /// </summary>
        private void Get8KDOPowerONStatus()
        {
            activated = false;
            if (gIO.module.remote8K && gIO.module.doCh > 0)
            {
                CmdDebug cmdDebug = new CmdDebug("GetPowerONStatus");
                short status = 0;

                CommonUI.SetCursor(Cursors.WaitCursor, true);

                DIOProtocol.GetPowerONStatus(this.gIO, ref cmdDebug, ref status);

                // Status 1 means enabled; any other value, including the initial 0 if the call
                // leaves it unchanged, unchecks the box and disables the button.
                if (status == 1)
                {
                    btnPowerOn.Enabled = true;
                    ckEnablePowerON.Checked = true;
                }
                else
                {
                    btnPowerOn.Enabled = false;
                    ckEnablePowerON.Checked = false;
                }

                CommonUI.SetCursor(Cursors.Default, false);
            }
            activated = true;
        }

		/// <summary>
		/// Shared click handler for every channel checkbox: records the new checked state in doBit
		/// and sends it to the device.
		/// </summary>
		private void DOButtonHandler(object sender, EventArgs e)
		{
            // Acts only while rdo_DO is checked; the designer setup starts it checked.
            if (!rdo_DO.Checked)
            {
                return;
            }//end if

			short resultBit =0;
			CmdDebug cmdDebug = new CmdDebug("DO_");
            uint doValue = 0;
            // The Tag is the boxed channel index; it is turned back into a number through its
            // string form.
            short ch =  short.Parse (((CheckBox)(sender)).Tag.ToString());

            if (btnDO[ch].Checked)
                doBit[ch] = 1;
            else
                doBit[ch] = 0;

            // When useProtocol is above 0 only the clicked bit is written; otherwise the whole
            // word is rebuilt from doBit and written.
            if (gIO.useProtocol > 0)
                resultBit = DIOProtocol.WriteDOBit(this.gIO, ref cmdDebug, ch, doBit[ch]);
            else
            {
                for (int i = 0; i < DOCh; i++)
                {
                    // Channel i contributes bit i; for example, doBit {1,0,1} gives 1 + 4 = 5.
                    doValue += (uint)(doBit[i] << i);
                }

                if (!gIO.isOffline)
                    resultBit = DIOProtocol.WriteDO(this.gIO, ref cmdDebug, doValue);

                // Recorded even when offline, so an offline UpdateDO shows the clicked pattern.
                OffLineDO = doValue;
            }
		}
        #endregion

        /// <summary>
        /// Disables the checkbox of each channel whose lockBit entry is 1 and enables the rest;
        /// lockBit needs at least doCh entries. lockOutput ends true if any channel is locked.
        /// </summary>
        public void EnableAlarmLock(byte[] lockBit)
        {
            lockOutput = false;
            for (int i = 0; i < gIO.module.doCh; i++)
            {
                if (lockBit[i] == 1)
                {
                    lockOutput = true;
                    btnDO[i].Enabled = false;
                }
                else
                {
                    btnDO[i].Enabled = true;
                }
            }
        }

		/// <summary>
		/// Polling refresh. It reads the output word, or uses OffLineDO when offline, and shows it
		/// in decimal and hex. It then copies the bits into doBit and the checkboxes, and for
		/// "7046" also reads the wiring status.
		/// </summary>
		public void UpdateDO()
		{
            short cmdResult = 0;
            uint wiringWord = 0;
            CmdDebug cmdDebug;
            byte[] wiringStatus = new byte[DOCh];

            // Auto-configured online modules keep both value buttons disabled; this branch whitens
            // the labels and shows hex with a 0x prefix.
            if (gIO.module.autoConfig && !OffLineFlag && !gIO.isOffline)
            {
                btnPowerOn.Enabled = false;
                btnSafeValue.Enabled = false;

                uint doValue = 0;
                byte[] doBit = new byte[gIO.module.doCh];
                cmdDebug = new CmdDebug("ReadDO");
                if (OffLineFlag)
                {
                    doValue = OffLineDO;
                    Protocol.toBinary(doValue, DOCh, doBit);
                    cmdResult = 0;
                }
                else
                {
                    cmdResult = DIOProtocol.ReadDO(this.gIO, ref cmdDebug, ref doValue, doBit);
                }

                // On a failed read the labels, doBit and checkboxes keep their previous state.
                if (cmdResult == 0)
                {
                    //active output station for double byte data
                    this.lbDODeci.BackColor = Color.White;
                    this.lbDODeci.Text = doValue.ToString();

                    this.lbDOHex.BackColor = Color.White;
                    this.lbDOHex.Text = "0x" + doValue.ToString("X8");

                    // doBit now refers to the array just read, so the next click or value button
                    // works from the device state.
                    this.doBit = doBit;

                    for (int i = 0; i < DOCh; i++)
                    {
                        if (doBit[i] == 1)
                            btnDO[i].Checked = true;
                        else
                            btnDO[i].Checked = false;
                    }
                }
            }
            else
            {
                // For remote8K the power-on button follows the enable checkbox; otherwise a lock
                // disables it, and PIR130 leaves it unchanged.
                if (gIO.module.remote8K && gIO.module.doCh > 0)
                {
                    if (ckEnablePowerON.Checked)
                        btnPowerOn.Enabled = true;
                    else
                        btnPowerOn.Enabled = false;
                }
                else if (this.lockOutput)
                    btnPowerOn.Enabled = false;
                else if (gIO.module.ID != "PIR130")
                {
                    btnPowerOn.Enabled = true;
                }

                if (this.lockOutput)
                    btnSafeValue.Enabled = false;
                else if (gIO.module.ID != "PIR130")
                {
                    btnSafeValue.Enabled = true;
                }

                uint doValue = 0;
                byte[] doBit = new byte[gIO.module.doCh];
                cmdDebug = new CmdDebug("ReadDO");
                if (OffLineFlag)
                {
                    doValue = OffLineDO;
                    Protocol.toBinary(doValue, DOCh, doBit);
                    cmdResult = 0;
                }
                else
                {
                    cmdResult = DIOProtocol.ReadDO(this.gIO, ref cmdDebug, ref doValue, doBit);
                }

                if (cmdResult == 0)
                {
                    //active output station for double byte data
                    this.lbDODeci.Text = doValue.ToString();
                    // Here hex uses an h suffix; for example, 5 shows as 00000005h.
                    this.lbDOHex.Text = doValue.ToString("X8") + "h";

                    this.doBit = doBit;

                    for (int i = 0; i < DOCh; i++)
                    {
                        // Each successful read here enables every channel checkbox, including any
                        // disabled by EnableAlarmLock or the PIR130 setup.
                        btnDO[i].Enabled = true;
                        if (doBit[i] == 1)
                            btnDO[i].Checked = true;
                        else
                            btnDO[i].Checked = false;
                    }
                }
            }

            if (gIO.module.ID == "7046")
            {
                cmdDebug = new CmdDebug("GetChWiringStatus");
                cmdResult = AOProtocol.GetChWiringStatus(this.gIO, ref cmdDebug, ref wiringWord, wiringStatus);

                if (cmdResult == 0)
                {
                    for (short i = 0; i < DOCh; i++)
                    {
                        // Wiring status 1 shows Open on red; any other value shows Close on white.
                        if (wiringStatus[i] == 1)
                        {
                            lbOffline[i].Text = "Open";
                            lbOffline[i].BackColor = Color.Red;
                        }
                        else
                        {
                            lbOffline[i].Text = "Close";
                            lbOffline[i].BackColor = Color.White;
                        }
                    }
                }                    
            }
		}

        #region Set Power ON and Safe Value
        /// <summary>
        /// "7024U" reads both values with one combined call; other modules read only the power-on
        /// word through UpdatePO.
        /// </summary>
        private void LoadPO()
        {
            if (gIO.module.ID == "7024U")
            {
                GetPowerOnSafeConfig();
                return;
            }

            this.UpdatePO();
        }

        /// <summary>
        /// Reads the safe value into the labels; for "7024U" it runs the combined read, so InitDO
        /// makes that call twice through LoadPO and LoadSafe.
        /// </summary>
        private void LoadSafe()
        {
            uint safeValue = 0;
            byte[] bits = new byte[DOCh];
            CmdDebug cmdDebug;
            short result = -1;
            if (gIO.module.ID == "7024U")
            {
                GetPowerOnSafeConfig();
                return;
            }

            cmdDebug = new CmdDebug("GetDOSafeValue");
            result = DIOProtocol.GetDOSafeValue(gIO, ref cmdDebug, ref safeValue, bits);

            // Labels change only on success.
            if (result == 0)
            {
                this.lbSafeDeci.Text = safeValue.ToString();
                this.lbSafeHex.Text = safeValue.ToString("X8") + "h";
            }
        }

        /// <summary>
        /// Reads the power-on word for display; the per-channel bits it returns are not kept.
        /// </summary>
        private void UpdatePO()
        {
            short cmdResult = 0;
            uint getValue = 0;
            byte[] bits = new byte[DOCh];
            CmdDebug cmdDebug;

            cmdDebug = new CmdDebug("GetDOPowerON");
            cmdResult = DIOProtocol.GetDOPowerON(gIO, ref cmdDebug, ref getValue, bits);

            if (cmdResult == 0)
            {
                this.lbPowerDeci.Text = getValue.ToString();
                this.lbPowerHex.Text = getValue.ToString("X8") + "h";
            }
        }

        /// <summary>
        /// Reads the power-on and safe words as 16-bit values through the combined call and stores
        /// them in the fields. Each is expanded into per-channel bits with Protocol.toBinary and
        /// both are displayed. Returns the call's status, 0 meaning success.
        /// </summary>
        private short GetPowerOnSafeConfig()
        {
            //Get power-on and safe value
            short result = 0;
            ushort powerONValue = 0;
            ushort safeValue = 0;
            CmdDebug cmdDebug = new CmdDebug("GetPower_Safe_AI");
            result = AIProtocol.GetPower_Safe_AI(this.gIO, ref cmdDebug, ref powerONValue, ref safeValue);

            if (result == 0)
            {
                this.powerONValue = powerONValue;
                this.safeValue = safeValue;
                Protocol.toBinary(powerONValue, DOCh, this.powerOnBit);
                Protocol.toBinary(safeValue, DOCh, this.safeBit);
				this.lbPowerDeci.Text = powerONValue.ToString();
				this.lbPowerHex.Text = powerONValue.ToString("X8") + "h";
                this.lbSafeDeci.Text = safeValue.ToString();
                this.lbSafeHex.Text = safeValue.ToString("X8") + "h";
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Channel count, read from the module on each access; every per-channel array and loop
        /// uses it.
        /// </summary>
        private short DOCh
        {
            get { return this.gIO.module.doCh; }
        }

        /// <summary>
        /// Stores the pattern currently in doBit as the power-on value, then reloads the labels
        /// from the device.
        /// </summary>
        private void btnPowerOn_Click(object sender, EventArgs e)
        {
            int i = 0;
            short result = 0;
            CmdDebug cmdDebug = new CmdDebug("SetDO_PowerON");
            uint doValue = 0;

            for (i = 0; i < DOCh; i++)
            {
                // The value stored is whatever is shown on screen now.
                doValue += (uint)(doBit[i] << i);
            }

            // For "7024U" the bits go into powerOnBit and both values are written together; the
            // safe value is resent from safeBit unchanged.
            if (gIO.module.ID == "7024U")
            {
                for (int a = 0; a < DOCh; a++)
                    powerOnBit[a] = doBit[a];

                this.SetPowerOnSafeValue();

            }
            else
            {
                result = DIOProtocol.SetDOPowerON(this.gIO, ref cmdDebug, doValue);
            }

            LoadPO();
        }

        /// <summary>
        /// Stores the pattern currently in doBit as the safe value, then reloads the labels from
        /// the device.
        /// </summary>
        private void btnSafeValue_Click(object sender, EventArgs e)
        {
            int i = 0;
            short result = 0;
            CmdDebug cmdDebug = new CmdDebug("SetDO_SafeValue");
            uint safeValue = 0;

            for (i = 0; i < DOCh; i++)
            {
                safeValue += (uint)(doBit[i] << i);
            }

            if (gIO.module.ID == "7024U")
            {
                for (int a = 0; a < DOCh; a++)
                    safeBit[a] = doBit[a];

                this.SetPowerOnSafeValue();
            }
            else
            {
                result = DIOProtocol.SetSafeValue(this.gIO, ref cmdDebug, safeValue);
            }
            LoadSafe();
        }

        /// <summary>
        /// Packs powerOnBit and safeBit into 16-bit words and writes both with one call. Bits for
        /// channel 16 and up are cut off by the ushort cast.
        /// </summary>
        private short SetPowerOnSafeValue()
        {
            short result = 0;
            CmdDebug cmdDebug = new CmdDebug("SetPower_Safe_AI");
            ushort powerONValue = 0;
            ushort safeValue = 0;

            for (int i = 0; i < DOCh; i++)
            {
                powerONValue += (ushort)(this.powerOnBit[i]<< i);
            }

            for (int i = 0; i < DOCh; i++)
            {
                safeValue += (ushort)(safeBit[i] << i);
            }

            result = AIProtocol.SetPower_Safe_AI(this.gIO, ref cmdDebug, powerONValue, safeValue);

            if (result == 0)
            {
                // The fields are updated only when the write succeeds.
                this.powerONValue = powerONValue;
                this.safeValue = safeValue;
            }

            return result;
        }

        /// <summary>
        /// Unchecking disables the power-on value; checking stores the current doBit pattern as the
        /// power-on value. The status is then re-read, which sets the checkbox to the device state
        /// without re-entering, because activated is cleared meanwhile.
        /// </summary>
        private void ckEnablePowerON_CheckStateChanged(object sender, EventArgs e)
        {
            short result = -1;

            if (activated)
            {
                if (!ckEnablePowerON.Checked)
                {
                    CmdDebug cmdDebug = new CmdDebug("DisablePowerOnValue");
                    DIOProtocol.DisablePowerOnValue(this.gIO, ref cmdDebug);
                }
                else
                {
                    CmdDebug cmdDebug = new CmdDebug("SetPowerOnValue");

                    uint powerONValue = 0;

                    for (int i = 0; i < DOCh; i++)
                    {
                        powerONValue += (uint)(doBit[i] << i);
                    }

                    result = DIOProtocol.SetDOPowerON(this.gIO, ref cmdDebug, powerONValue);
                }
                Get8KDOPowerONStatus();
            }
        }

        /// <summary>
        /// Sends both group selections in one call, whichever combo changed, and reads them back on
        /// success. An unselected combo's index of -1 becomes 255 in the byte cast.
        /// </summary>
        private void SetPWMMode(object sender, EventArgs e)
        {
            if (activated)
            {
                byte group0Index = (byte)cboGroup0.SelectedIndex;
                byte group1Index = (byte)cboGroup1.SelectedIndex;
                CmdDebug cmdDebug = new CmdDebug("Set DO PWM Mode");
                short result = DIOProtocol.SetDOPWMMode(gIO, ref cmdDebug, group0Index, group1Index);
                if (result == 0)
                    GetPWMMode();
            }
        }

        /// <summary>
        /// Reads the PWM modes into the combos with activated cleared, so SetPWMMode is not
        /// triggered. An index beyond the eight items throws.
        /// </summary>
        private void GetPWMMode()
        {
            byte group0Index = 0;
            byte group1Index = 0;
            CmdDebug cmdDebug = new CmdDebug("Get DO PWM Mode");
            short result = DIOProtocol.GetDOPWMMode(gIO, ref cmdDebug, ref group0Index, ref group1Index);
            if (result == 0)
            {
                activated = false;
                cboGroup0.SelectedIndex = group0Index;
                cboGroup1.SelectedIndex = group1Index;
                activated = true;
            }
        }
    }
}
