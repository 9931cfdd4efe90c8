using System.Windows.Forms;
namespace Simple_NFC_Demo
{
	partial class Form1
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.lbLogger = new System.Windows.Forms.ListBox();
            this.txtURIString = new System.Windows.Forms.TextBox();
            this.cbURIType = new System.Windows.Forms.ComboBox();
            this.txtCurentString = new System.Windows.Forms.TextBox();
            this.txtCurrentURItype = new System.Windows.Forms.TextBox();
            this.btnChangeMessage = new System.Windows.Forms.Button();
            this.cbReceiveMessage = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // lbLogger
            // 
            this.lbLogger.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbLogger.FormattingEnabled = true;
            this.lbLogger.ItemHeight = 14;
            this.lbLogger.Location = new System.Drawing.Point(12, 214);
            this.lbLogger.Name = "lbLogger";
            this.lbLogger.Size = new System.Drawing.Size(657, 298);
            this.lbLogger.TabIndex = 0;
            // 
            // txtURIString
            // 
            this.txtURIString.Location = new System.Drawing.Point(139, 146);
            this.txtURIString.MaxLength = 254;
            this.txtURIString.Name = "txtURIString";
            this.txtURIString.Size = new System.Drawing.Size(530, 20);
            this.txtURIString.TabIndex = 1;
            // 
            // cbURIType
            // 
            this.cbURIType.FormattingEnabled = true;
            this.cbURIType.Location = new System.Drawing.Point(12, 145);
            this.cbURIType.Name = "cbURIType";
            this.cbURIType.Size = new System.Drawing.Size(110, 21);
            this.cbURIType.TabIndex = 2;
            // 
            // txtCurentString
            // 
            this.txtCurentString.Location = new System.Drawing.Point(139, 106);
            this.txtCurentString.Name = "txtCurentString";
            this.txtCurentString.ReadOnly = true;
            this.txtCurentString.Size = new System.Drawing.Size(530, 20);
            this.txtCurentString.TabIndex = 3;
            // 
            // txtCurrentURItype
            // 
            this.txtCurrentURItype.Location = new System.Drawing.Point(12, 106);
            this.txtCurrentURItype.Name = "txtCurrentURItype";
            this.txtCurrentURItype.ReadOnly = true;
            this.txtCurrentURItype.Size = new System.Drawing.Size(110, 20);
            this.txtCurrentURItype.TabIndex = 4;
            // 
            // btnChangeMessage
            // 
            this.btnChangeMessage.Location = new System.Drawing.Point(321, 172);
            this.btnChangeMessage.Name = "btnChangeMessage";
            this.btnChangeMessage.Size = new System.Drawing.Size(116, 23);
            this.btnChangeMessage.TabIndex = 5;
            this.btnChangeMessage.Text = "Change Message";
            this.btnChangeMessage.UseVisualStyleBackColor = true;
            this.btnChangeMessage.Click += new System.EventHandler(this.btnChangeMessage_Click);
            // 
            // cbReceiveMessage
            // 
            this.cbReceiveMessage.AutoSize = true;
            this.cbReceiveMessage.Location = new System.Drawing.Point(203, 176);
            this.cbReceiveMessage.Name = "cbReceiveMessage";
            this.cbReceiveMessage.Size = new System.Drawing.Size(112, 17);
            this.cbReceiveMessage.TabIndex = 6;
            this.cbReceiveMessage.Text = "Receive Message";
            this.cbReceiveMessage.UseVisualStyleBackColor = true;
            this.cbReceiveMessage.CheckedChanged += new System.EventHandler(this.cbReceiveMessage_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 90);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(144, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Currently Send URI Message";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 129);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(72, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "URI Message";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::SimpleNFCDemo.Properties.Resources.RFID__493x163_;
            this.pictureBox1.Location = new System.Drawing.Point(13, 13);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(190, 64);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 7;
            this.pictureBox1.TabStop = false;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(681, 528);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.cbReceiveMessage);
            this.Controls.Add(this.btnChangeMessage);
            this.Controls.Add(this.txtCurrentURItype);
            this.Controls.Add(this.txtCurentString);
            this.Controls.Add(this.cbURIType);
            this.Controls.Add(this.txtURIString);
            this.Controls.Add(this.lbLogger);
            this.MinimumSize = new System.Drawing.Size(697, 567);
            this.Name = "Form1";
            this.Text = "Simple NFC Demo 1.00";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		private ListBox lbLogger;
		private TextBox txtURIString;
		private ComboBox cbURIType;
		private TextBox txtCurentString;
		private TextBox txtCurrentURItype;
		private Button btnChangeMessage;
		private CheckBox cbReceiveMessage;
		private PictureBox pictureBox1;
		private Label label1;
		private Label label2;

	}
}
