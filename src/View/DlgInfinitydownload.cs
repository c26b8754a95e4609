/*
 * Shows a fixed-size window with a read-only rich-text log and a progress bar, both reachable only
 * through the public setter methods. Callers set the bar's maximum with SetProgressInit, then push
 * positions with SetProgressValue, and append coloured lines with SetLogMsg. ExitBtn is a public
 * field, so outside code can reach the button directly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BelvaVex.View
{
    /// <summary>
    /// 連続無限ダウンロードダイアログ
    /// </summary>
    public class DlgInfinitydownload : Form
    {
        
        /// <summary>
        /// クラスの初期化
        /// </summary>
        public DlgInfinitydownload()
        {
            InitializeComponent();
            
            return;
        }
        
        /// <summary>
        /// The caret is moved to the end and the colours are set before appending, so that the new
        /// line takes them rather than the text already in the log.
        /// </summary>
        public void SetLogMsg(string str, Color selCor, Color selBackCor)
        {
            
            this.DownloadLog.Select(this.DownloadLog.TextLength, 0);
            this.DownloadLog.SelectionColor = selCor;
            this.DownloadLog.SelectionBackColor = selBackCor;
            this.DownloadLog.AppendText(str + Environment.NewLine);
            
            return;
        }
        
        public void SetProgressInit(int maxNum)
        {
            
            // ProgressBar throws ArgumentOutOfRangeException for a negative Maximum.
            this.DownloadPrgbar.Maximum = maxNum;
            
            return;
        }
        
        public void SetProgressValue(int num)
        {
            
            // ProgressBar throws unless Value lies between Minimum (0 by default) and Maximum, so
            // SetProgressInit must run first; after SetProgressInit(10), values 0 to 10 are
            // accepted.
            this.DownloadPrgbar.Value = num;
            
            return;
        }
        
        private void ExitBtn_Click(object sender, EventArgs e)
        {
            return;
        }
        
        #region デザイナーで追加されたコード
        
        private ProgressBar DownloadPrgbar;
        private RichTextBox DownloadLog;
        public Button ExitBtn;
        private IContainer components = null;
        
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so here it stays null and only the
            // base disposal runs.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        private void InitializeComponent()
        {
            this.ExitBtn = new Button();
            this.DownloadPrgbar = new ProgressBar();
            this.DownloadLog = new RichTextBox();
            this.SuspendLayout();
            // 
            // ExitBtn
            // 
            this.ExitBtn.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Right);
            this.ExitBtn.Location = new Point(383, 12);
            this.ExitBtn.Name = "ExitBtn";
            this.ExitBtn.Size = new Size(75, 23);
            this.ExitBtn.TabIndex = 0;
            this.ExitBtn.Text = "終了";
            this.ExitBtn.UseVisualStyleBackColor = true;
            this.ExitBtn.Click += new EventHandler(this.ExitBtn_Click);
            // 
            // DownloadPrgbar
            // 
            this.DownloadPrgbar.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            this.DownloadPrgbar.Location = new Point(12, 41);
            this.DownloadPrgbar.Name = "DownloadPrgbar";
            this.DownloadPrgbar.Size = new Size(446, 23);
            this.DownloadPrgbar.TabIndex = 1;
            // 
            // DownloadLog
            // 
            this.DownloadLog.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            this.DownloadLog.Location = new Point(12, 70);
            this.DownloadLog.Name = "DownloadLog";
            this.DownloadLog.ReadOnly = true;
            this.DownloadLog.Size = new Size(446, 157);
            this.DownloadLog.TabIndex = 2;
            this.DownloadLog.Text = "";
            // 
            // DlgInfinitydownload
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(470, 239);
            this.Controls.Add(this.DownloadLog);
            this.Controls.Add(this.DownloadPrgbar);
            this.Controls.Add(this.ExitBtn);
            this.Name = "DlgInfinitydownload";
            this.Text = "連続無限ダウンロード";
            this.ResumeLayout(false);
        }
        
        #endregion
    }
}
