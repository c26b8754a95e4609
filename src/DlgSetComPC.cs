/*
 * Dialog for editing the PC-side communication settings held in the shared DL_IniData: serial
 * port, baud rate and parity for RS-232C, or a four-part IP address for LAN. On load it fills the
 * controls from the ini values. GetConnectorSel reads the port combo text to decide which of the
 * serial and LAN panels is enabled. The select button checks the entries, writes them back into
 * the ini object and closes the form. The cancel button only carries DialogResult.Cancel from the
 * designer and writes nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;
using System.Net;

namespace BelvaVex
{
    public class DlgSetComPC : Form
    {
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnSelect;
        private System.Windows.Forms.Label lblSpeed;
        private System.Windows.Forms.Label lblPort;
        /// <summary>
        /// Lists the serial port names found at load time. Its text also chooses between serial and
        /// LAN mode through GetConnectorSel.
        /// </summary>
        private System.Windows.Forms.ComboBox CmbPort;
        private System.Windows.Forms.Label lblIP;
        /// <summary>
        /// The four octet boxes are filled on load by splitting the stored address, and joined with
        /// dots on save. The designer hides them and the IP label.
        /// </summary>
        private System.Windows.Forms.TextBox TbxIp1;
        private System.Windows.Forms.TextBox TbxIp2;
        private System.Windows.Forms.TextBox TbxIp3;
        private System.Windows.Forms.TextBox TbxIp4;
        private System.Windows.Forms.Panel pnlSerial;
        private System.Windows.Forms.Panel pnlLAN;
        private System.Windows.Forms.Panel pnlPort;
        private System.Windows.Forms.Panel pnlCommand;
        private System.Windows.Forms.Panel pnlSpace;
        /// <summary>
        /// Its designer items are replaced at load, so the stored baud setting is an index into
        /// CommonUtil.GetBaudRateList, not a rate value.
        /// </summary>
        private System.Windows.Forms.ComboBox cmbBaudRate;
        private System.Windows.Forms.Label lblIPS3;
        private System.Windows.Forms.Label lblIPS2;
        private System.Windows.Forms.Label lblIPS1;
        private System.Windows.Forms.Label lblParity;
        private System.Windows.Forms.ComboBox cmbParity;

        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DlgSetComPC()
        {
            InitializeComponent();
            SetResourceString();
        }

        /// <summary>
        /// ロード時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DlgSetComPC_Load(object sender, EventArgs e)
        {
            DL_DataManage dataMng = DL_DataManage.getInstance();
            string[] strPort = SerialPort.GetPortNames();
            CmbPort.Items.Clear();
            // Only ports present at load time are offered, so a port saved earlier but now absent
            // is not in the list.
            CmbPort.Items.AddRange(strPort);
            CmbPort.Text = dataMng.IniData.Port;

            cmbBaudRate.Items.Clear();
            cmbBaudRate.Items.AddRange(CommonUtil.GetBaudRateList());

            // A stored index such as -1, or one at or beyond the item count, leaves the combo with
            // no selection instead of throwing.
            int index = dataMng.IniData.Baudrate;
            if (0 <= index && index < cmbBaudRate.Items.Count)
            {
                cmbBaudRate.SelectedIndex = index;
            }

            int parity = dataMng.IniData.Parity;
            cmbParity.SelectedIndex = parity;

            string[] arrIP = dataMng.IniData.IPAdress.Split('.');
            // A stored address that does not split into exactly four parts, such as 10.0.1, leaves
            // all four boxes empty.
            if (4 == arrIP.Length)
            {
                TbxIp1.Text = arrIP[0];
                TbxIp2.Text = arrIP[1];
                TbxIp3.Text = arrIP[2];
                TbxIp4.Text = arrIP[3];
            }

            // No default case is needed, because GetConnectorSel returns only 0 or 1.
            switch (GetConnectorSel())
            {
                case 0:
                    pnlSerial.Enabled = true;
                    pnlLAN.Enabled = false;
                    break;
                case 1:
                    pnlSerial.Enabled = false;
                    pnlLAN.Enabled = true;
                    break;
            }
        }

        /// <summary>
        /// 使用する通信ポートの選択
        /// </summary>
        /// <returns>0:RS232C,1:LAN</returns>
        public int GetConnectorSel()
        {
            // Returns 1 only when the port combo text equals the message-table string for
            // STR_50_0001, and 0 otherwise. The result follows the current text, so each call
            // reads the control again.
            int ret = 0;
            if (CmbPort.Text.Equals(MessageTable.GetMessage("STR_50_0001")))
            {
                ret = 1;
            }
            return ret;
        }

        /// <summary>
        /// 選択処理制御
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelect_Click(object sender, EventArgs e)
        {
            // クラスのオブジェクト化
            DL_DataManage dataMng = DL_DataManage.getInstance();

            string strErr = string.Empty;
            bool blCheckIP = true;

            // ポートの確認
            if (GetConnectorSel() == 0
                && string.IsNullOrEmpty(CmbPort.Text))
            {
                strErr = MessageTable.GetMessage("ERR_50_0001");
                MessageBox.Show(strErr, InfoSOSA_Platform.Platform.So.AppName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
            {
                // Boxes holding 192, 168, 0 and 10 give 192.168.0.10. An empty box gives two dots
                // in a row, which fails the parse below.
                string strTemp = TbxIp1.Text + "." + TbxIp2.Text + "." + TbxIp3.Text + "." + TbxIp4.Text;

                // IP入力の確認
                try
                {
                    // The error text is fetched before parsing so the catch block can show it.
                    strErr = MessageTable.GetMessage("ERR_50_0000");
                    IPAddress.Parse(strTemp);
                }
                catch
                {
                    // In LAN mode a bad address blocks saving and keeps the dialog open. In serial
                    // mode the other settings are still saved, and the stored address keeps its
                    // previous value.
                    if (1 == GetConnectorSel())
                    {
                        MessageBox.Show(strErr, InfoSOSA_Platform.Platform.So.AppName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }
                    blCheckIP = false;
                }

                // 保存
                dataMng.IniData.Connecter = GetConnectorSel();
                dataMng.IniData.Baudrate = cmbBaudRate.SelectedIndex;
                dataMng.IniData.Parity = cmbParity.SelectedIndex;
                // The stored port is overwritten only in serial mode, so switching to LAN keeps
                // the last serial port.
                if (GetConnectorSel() == 0
                && !string.IsNullOrEmpty(CmbPort.Text))
                {
                    dataMng.IniData.Port = CmbPort.Text;
                }
                if (blCheckIP)
                {
                    dataMng.IniData.IPAdress = strTemp;
                }

                // 画面を閉じる
                Close();
            }
        }

        /// <summary>
        /// リソース文字列を取得し設定します。
        /// </summary>
        private void SetResourceString()
        {
            // Each text is looked up by form name and control name, so renaming a control in the
            // designer changes its key.
            btnSelect.Text = MessageTable.GetResString(this.Name, btnSelect.Name);
            btnCancel.Text = MessageTable.GetResString(this.Name, btnCancel.Name);
            lblPort.Text = MessageTable.GetResString(this.Name, lblPort.Name);
            lblSpeed.Text = MessageTable.GetResString(this.Name, lblSpeed.Name);
            lblParity.Text = MessageTable.GetResString(this.Name, lblParity.Name);
            lblSpeed.Text = MessageTable.GetResString(this.Name, lblSpeed.Name);
            lblPort.Text = MessageTable.GetResString(this.Name, lblPort.Name);
            lblIP.Text = MessageTable.GetResString(this.Name, lblIP.Name);

            // リソース文字列を設定する
            this.Text = MessageTable.GetResString(this.Name, "Title");
        }

        /// <summary>
        /// 通信ポート変更時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CmbPort_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // SelectionChangeCommitted fires only when the user selects an item, so this repeats
            // the panel choice made in the load handler.
            switch (GetConnectorSel())
            {
                case 0:
                    pnlSerial.Enabled = true;
                    pnlLAN.Enabled = false;
                    break;
                case 1:
                    pnlSerial.Enabled = false;
                    pnlLAN.Enabled = true;
                    break;
            }
        }

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true</param>
        protected override void Dispose(bool disposing)
        {
            // components is non-null only when the designer adds container-owned components. The
            // controls themselves are disposed by the base Form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSelect = new System.Windows.Forms.Button();
            this.lblPort = new System.Windows.Forms.Label();
            this.CmbPort = new System.Windows.Forms.ComboBox();
            this.lblSpeed = new System.Windows.Forms.Label();
            this.lblIP = new System.Windows.Forms.Label();
            this.TbxIp1 = new System.Windows.Forms.TextBox();
            this.TbxIp2 = new System.Windows.Forms.TextBox();
            this.TbxIp3 = new System.Windows.Forms.TextBox();
            this.TbxIp4 = new System.Windows.Forms.TextBox();
            this.pnlSerial = new System.Windows.Forms.Panel();
            this.cmbParity = new System.Windows.Forms.ComboBox();
            this.lblParity = new System.Windows.Forms.Label();
            this.cmbBaudRate = new System.Windows.Forms.ComboBox();
            this.pnlLAN = new System.Windows.Forms.Panel();
            this.lblIPS3 = new System.Windows.Forms.Label();
            this.lblIPS2 = new System.Windows.Forms.Label();
            this.lblIPS1 = new System.Windows.Forms.Label();
            this.pnlPort = new System.Windows.Forms.Panel();
            this.pnlCommand = new System.Windows.Forms.Panel();
            this.pnlSpace = new System.Windows.Forms.Panel();
            this.pnlSerial.SuspendLayout();
            this.pnlLAN.SuspendLayout();
            this.pnlPort.SuspendLayout();
            this.pnlCommand.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnCancel.Location = new System.Drawing.Point(261, 10);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 30);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnSelect
            // 
            this.btnSelect.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnSelect.Location = new System.Drawing.Point(141, 10);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(100, 30);
            this.btnSelect.TabIndex = 4;
            this.btnSelect.Text = "選択";
            this.btnSelect.UseVisualStyleBackColor = true;
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // lblPort
            // 
            this.lblPort.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblPort.Location = new System.Drawing.Point(10, 10);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(120, 18);
            this.lblPort.TabIndex = 0;
            this.lblPort.Text = "ポート：";
            this.lblPort.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // CmbPort
            // 
            this.CmbPort.Dock = System.Windows.Forms.DockStyle.Left;
            this.CmbPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CmbPort.FormattingEnabled = true;
            this.CmbPort.Location = new System.Drawing.Point(130, 10);
            this.CmbPort.Name = "CmbPort";
            this.CmbPort.Size = new System.Drawing.Size(83, 20);
            this.CmbPort.TabIndex = 1;
            this.CmbPort.SelectionChangeCommitted += new System.EventHandler(this.CmbPort_SelectionChangeCommitted);
            // 
            // lblSpeed
            // 
            this.lblSpeed.Location = new System.Drawing.Point(10, 10);
            this.lblSpeed.Name = "lblSpeed";
            this.lblSpeed.Size = new System.Drawing.Size(105, 29);
            this.lblSpeed.TabIndex = 2;
            this.lblSpeed.Text = "通信速度：";
            this.lblSpeed.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblIP
            // 
            this.lblIP.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblIP.Location = new System.Drawing.Point(10, 10);
            this.lblIP.Name = "lblIP";
            this.lblIP.Size = new System.Drawing.Size(120, 18);
            this.lblIP.TabIndex = 0;
            this.lblIP.Text = "相手先先IPアドレス：";
            this.lblIP.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblIP.Visible = false;
            // 
            // TbxIp1
            // 
            this.TbxIp1.Dock = System.Windows.Forms.DockStyle.Left;
            this.TbxIp1.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.TbxIp1.Location = new System.Drawing.Point(130, 10);
            this.TbxIp1.MaxLength = 256;
            this.TbxIp1.Name = "TbxIp1";
            this.TbxIp1.Size = new System.Drawing.Size(34, 19);
            this.TbxIp1.TabIndex = 19;
            this.TbxIp1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.TbxIp1.Visible = false;
            // 
            // TbxIp2
            // 
            this.TbxIp2.Dock = System.Windows.Forms.DockStyle.Left;
            this.TbxIp2.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.TbxIp2.Location = new System.Drawing.Point(171, 10);
            this.TbxIp2.MaxLength = 256;
            this.TbxIp2.Name = "TbxIp2";
            this.TbxIp2.Size = new System.Drawing.Size(34, 19);
            this.TbxIp2.TabIndex = 20;
            this.TbxIp2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.TbxIp2.Visible = false;
            // 
            // TbxIp3
            // 
            this.TbxIp3.Dock = System.Windows.Forms.DockStyle.Left;
            this.TbxIp3.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.TbxIp3.Location = new System.Drawing.Point(212, 10);
            this.TbxIp3.MaxLength = 256;
            this.TbxIp3.Name = "TbxIp3";
            this.TbxIp3.Size = new System.Drawing.Size(34, 19);
            this.TbxIp3.TabIndex = 21;
            this.TbxIp3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.TbxIp3.Visible = false;
            // 
            // TbxIp4
            // 
            this.TbxIp4.Dock = System.Windows.Forms.DockStyle.Left;
            this.TbxIp4.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.TbxIp4.Location = new System.Drawing.Point(253, 10);
            this.TbxIp4.MaxLength = 256;
            this.TbxIp4.Name = "TbxIp4";
            this.TbxIp4.Size = new System.Drawing.Size(34, 19);
            this.TbxIp4.TabIndex = 22;
            this.TbxIp4.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.TbxIp4.Visible = false;
            // 
            // pnlSerial
            // 
            this.pnlSerial.Controls.Add(this.cmbParity);
            this.pnlSerial.Controls.Add(this.lblParity);
            this.pnlSerial.Controls.Add(this.cmbBaudRate);
            this.pnlSerial.Controls.Add(this.lblSpeed);
            this.pnlSerial.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlSerial.Location = new System.Drawing.Point(10, 48);
            this.pnlSerial.Name = "pnlSerial";
            this.pnlSerial.Padding = new System.Windows.Forms.Padding(10);
            this.pnlSerial.Size = new System.Drawing.Size(371, 76);
            this.pnlSerial.TabIndex = 6;
            // 
            // cmbParity
            // 
            this.cmbParity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbParity.FormattingEnabled = true;
            this.cmbParity.Items.AddRange(new object[] {
            "なし",
            "偶数",
            "奇数"});
            this.cmbParity.Location = new System.Drawing.Point(130, 43);
            this.cmbParity.Name = "cmbParity";
            this.cmbParity.Size = new System.Drawing.Size(123, 20);
            this.cmbParity.TabIndex = 6;
            // 
            // lblParity
            // 
            this.lblParity.Location = new System.Drawing.Point(13, 39);
            this.lblParity.Name = "lblParity";
            this.lblParity.Size = new System.Drawing.Size(65, 27);
            this.lblParity.TabIndex = 5;
            this.lblParity.Text = "パリティ：";
            this.lblParity.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cmbBaudRate
            // 
            this.cmbBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBaudRate.FormattingEnabled = true;
            this.cmbBaudRate.Items.AddRange(new object[] {
            "115200",
            "57600",
            "38400",
            "19200",
            "9600",
            "4800"});
            this.cmbBaudRate.Location = new System.Drawing.Point(130, 15);
            this.cmbBaudRate.Name = "cmbBaudRate";
            this.cmbBaudRate.Size = new System.Drawing.Size(123, 20);
            this.cmbBaudRate.TabIndex = 4;
            // 
            // pnlLAN
            // 
            this.pnlLAN.Controls.Add(this.TbxIp4);
            this.pnlLAN.Controls.Add(this.lblIPS3);
            this.pnlLAN.Controls.Add(this.TbxIp3);
            this.pnlLAN.Controls.Add(this.lblIPS2);
            this.pnlLAN.Controls.Add(this.TbxIp2);
            this.pnlLAN.Controls.Add(this.lblIPS1);
            this.pnlLAN.Controls.Add(this.TbxIp1);
            this.pnlLAN.Controls.Add(this.lblIP);
            this.pnlLAN.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlLAN.Location = new System.Drawing.Point(10, 124);
            this.pnlLAN.Name = "pnlLAN";
            this.pnlLAN.Padding = new System.Windows.Forms.Padding(10);
            this.pnlLAN.Size = new System.Drawing.Size(371, 38);
            this.pnlLAN.TabIndex = 7;
            // 
            // lblIPS3
            // 
            this.lblIPS3.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblIPS3.Location = new System.Drawing.Point(246, 10);
            this.lblIPS3.Name = "lblIPS3";
            this.lblIPS3.Size = new System.Drawing.Size(7, 18);
            this.lblIPS3.TabIndex = 25;
            this.lblIPS3.Text = ".";
            this.lblIPS3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblIPS3.Visible = false;
            // 
            // lblIPS2
            // 
            this.lblIPS2.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblIPS2.Location = new System.Drawing.Point(205, 10);
            this.lblIPS2.Name = "lblIPS2";
            this.lblIPS2.Size = new System.Drawing.Size(7, 18);
            this.lblIPS2.TabIndex = 24;
            this.lblIPS2.Text = ".";
            this.lblIPS2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblIPS2.Visible = false;
            // 
            // lblIPS1
            // 
            this.lblIPS1.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblIPS1.Location = new System.Drawing.Point(164, 10);
            this.lblIPS1.Name = "lblIPS1";
            this.lblIPS1.Size = new System.Drawing.Size(7, 18);
            this.lblIPS1.TabIndex = 23;
            this.lblIPS1.Text = ".";
            this.lblIPS1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblIPS1.Visible = false;
            // 
            // pnlPort
            // 
            this.pnlPort.Controls.Add(this.CmbPort);
            this.pnlPort.Controls.Add(this.lblPort);
            this.pnlPort.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlPort.Location = new System.Drawing.Point(10, 10);
            this.pnlPort.Name = "pnlPort";
            this.pnlPort.Padding = new System.Windows.Forms.Padding(10);
            this.pnlPort.Size = new System.Drawing.Size(371, 38);
            this.pnlPort.TabIndex = 8;
            // 
            // pnlCommand
            // 
            this.pnlCommand.Controls.Add(this.btnSelect);
            this.pnlCommand.Controls.Add(this.pnlSpace);
            this.pnlCommand.Controls.Add(this.btnCancel);
            this.pnlCommand.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlCommand.Location = new System.Drawing.Point(10, 162);
            this.pnlCommand.Name = "pnlCommand";
            this.pnlCommand.Padding = new System.Windows.Forms.Padding(10);
            this.pnlCommand.Size = new System.Drawing.Size(371, 50);
            this.pnlCommand.TabIndex = 9;
            // 
            // pnlSpace
            // 
            this.pnlSpace.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlSpace.Location = new System.Drawing.Point(241, 10);
            this.pnlSpace.Name = "pnlSpace";
            this.pnlSpace.Size = new System.Drawing.Size(20, 30);
            this.pnlSpace.TabIndex = 6;
            // 
            // DlgSetComPC
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(391, 222);
            this.ControlBox = false;
            this.Controls.Add(this.pnlCommand);
            this.Controls.Add(this.pnlLAN);
            this.Controls.Add(this.pnlSerial);
            this.Controls.Add(this.pnlPort);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgSetComPC";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "通信設定(PC側)ダイアログ";
            this.Load += new System.EventHandler(this.DlgSetComPC_Load);
            this.pnlSerial.ResumeLayout(false);
            this.pnlLAN.ResumeLayout(false);
            this.pnlLAN.PerformLayout();
            this.pnlPort.ResumeLayout(false);
            this.pnlCommand.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
