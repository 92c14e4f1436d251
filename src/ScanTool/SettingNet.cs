/*
 * A dialog that shows a device's network settings and sends edited ones back. The Set button
 * checks the boxes, frames a write request and broadcasts it to UDP port 5000. It then shows a
 * modal tips window while a worker thread listens on port 5000 for the device's answer. The dialog
 * closes with DialogResult.OK only when a matching answer carries status 0x00.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using IAP_MODULE;

namespace ScanTool
{
    public class SettingNet : Form
    {
        public SettingNet(NetInfo netinfo)
        {
            InitializeComponent();
            txtIP.Text = new IPAddress(netinfo.device_ip).ToString();
            txtMac.Text = Util.HexArrayToString(netinfo.device_mac);
            txtPort.Text = netinfo.device_port.ToString("D");
            txtNetmask.Text = new IPAddress(netinfo.device_netmask).ToString();
            txtGateway.Text = new IPAddress(netinfo.device_GateWay).ToString();
        }

        /// <summary>
        /// Both sockets bind when the form is built: the sender to any free port, and the receiver
        /// to port 5000, where both the answer and the form's own broadcast arrive.
        /// </summary>
        public UdpClient UDPsend1 = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
        public UdpClient UDPrece1 = new UdpClient(new IPEndPoint(IPAddress.Any, 5000));
        private udpclient m_udpclient = new udpclient();
        private Label lblIP;
        private Label lblMac;
        private Label lblPort;
        private Label lblNetmask;
        private Label lblGateway;
        private TextBox txtIP;
        private TextBox txtMac;
        private TextBox txtPort;
        private TextBox txtNetmask;
        private TextBox txtGateway;
        private Button btnSet;

        private void btnSet_Click(object sender, EventArgs e)
        {
            try
            {
                TextBox[] boxes = { txtIP, txtNetmask, txtGateway };
                IPAddress[] addresses = new IPAddress[boxes.Length];
                for (int i = 0; i < boxes.Length; i++)
                {
                    if (boxes[i].Text.Length == 0)
                    {
                        MessageBox.Show(this, "Please enter the read/write ip address", this.Text);
                        return;
                    }
                    if (!IPAddress.TryParse(boxes[i].Text, out addresses[i]))
                    {
                        MessageBox.Show(this, "IP address format error", this.Text);
                        return;
                    }
                }
                // The MAC box is read-only and filled from the NetInfo, so an empty one ends the
                // click quietly, without a message.
                if (txtMac.Text.Length == 0)
                {
                    return;
                }
                if (txtPort.Text.Length == 0)
                {
                    MessageBox.Show(this, "Wrong port format", this.Text);
                    return;
                }

                NetInfo netinfo = new NetInfo();
                netinfo.device_ip = addresses[0].Address;
                netinfo.device_netmask = addresses[1].Address;
                netinfo.device_GateWay = addresses[2].Address;
                // The dashes of the 00-1A-2B form are removed first, so the hex pairs parse back
                // to bytes.
                netinfo.device_mac = Util.HexArrayFromString(txtMac.Text.Replace("-", ""));
                // int.Parse throws on text that isn't a number, and that exception reaches the
                // catch below. In an unchecked build the cast keeps only the low 16 bits, so 70000
                // becomes 4464.
                netinfo.device_port = (UInt16)Util.NumberFromString(txtPort.Text);

                // DATA: 01 (write) and the new NetInfo.
                Byte[] payload = new Byte[21];
                payload[0] = 0x01;
                // Places the 20 marshalled bytes right after the command byte.
                Buffer.BlockCopy(m_udpclient.StructureToByte(netinfo), 0, payload, 1, 20);
                Byte[] sendBytes = m_udpclient.MakePack(Form1.GETNETINFO, payload);
                UDPsend1.Send(sendBytes, sendBytes.Length, new IPEndPoint(IPAddress.Broadcast, 5000));

                // The tips window shows while a thread waits for the answer.
                Byte[] answer = null;
                message tips = new message();
                // The worker starts from Shown, so the tips window already has a handle when
                // BeginInvoke sends Close to the UI thread.
                tips.Shown += delegate
                {
                    new Thread(() =>
                    {
                        answer = WaitAnswer();
                        tips.BeginInvoke(new MethodInvoker(tips.Close));
                    }).Start();
                };
                // Blocks until the worker closes the window, so answer has been set by the time
                // this returns.
                tips.ShowDialog(this);

                if (answer == null)
                {
                    MessageBox.Show(this, "No answer from the device", this.Text);
                    return;
                }
                // Offset 5 is the first DATA byte of the answer, and any value other than zero
                // counts as a refusal.
                if (answer[5] != 0x00)
                {
                    MessageBox.Show(this, "The device did not take the settings", this.Text);
                    return;
                }
                UDPsend1.Close();
                UDPrece1.Close();
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, this.Text);
            }
        }

        /// <summary>
        /// Receives until a frame of this command with LEN 2 arrives or three seconds pass. If a
        /// single Receive waits 3000 ms, it throws a SocketException, and the wait ends with null.
        /// </summary>
        private Byte[] WaitAnswer()
        {
            DateTime deadline = DateTime.Now.AddSeconds(3);
            UDPrece1.Client.ReceiveTimeout = 3000;
            try
            {
                while (DateTime.Now < deadline)
                {
                    IPEndPoint point = new IPEndPoint(IPAddress.Any, 0);
                    Byte[] data = UDPrece1.Receive(ref point);
                    // The answer has LEN 02; our own broadcast comes back too, and is none.
                    if (m_udpclient.ReadPack(data, Form1.GETNETINFO) && data[4] == 0x02)
                    {
                        return data;
                    }
                }
            }
            catch (SocketException)
            {
            }
            return null;
        }

        private void InitializeComponent()
        {
            this.lblIP = new System.Windows.Forms.Label();
            this.lblMac = new System.Windows.Forms.Label();
            this.lblPort = new System.Windows.Forms.Label();
            this.lblNetmask = new System.Windows.Forms.Label();
            this.lblGateway = new System.Windows.Forms.Label();
            this.txtIP = new System.Windows.Forms.TextBox();
            this.txtMac = new System.Windows.Forms.TextBox();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.txtNetmask = new System.Windows.Forms.TextBox();
            this.txtGateway = new System.Windows.Forms.TextBox();
            this.btnSet = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblIP
            // 
            this.lblIP.AutoSize = true;
            this.lblIP.Location = new System.Drawing.Point(12, 15);
            this.lblIP.Name = "lblIP";
            this.lblIP.Text = "IPaddr";
            // 
            // txtIP
            // 
            this.txtIP.Location = new System.Drawing.Point(90, 12);
            this.txtIP.Name = "txtIP";
            this.txtIP.Size = new System.Drawing.Size(160, 21);
            this.txtIP.TabIndex = 1;
            // 
            // lblMac
            // 
            this.lblMac.AutoSize = true;
            this.lblMac.Location = new System.Drawing.Point(12, 42);
            this.lblMac.Name = "lblMac";
            this.lblMac.Text = "Macaddr";
            // 
            // txtMac
            // 
            this.txtMac.Location = new System.Drawing.Point(90, 39);
            this.txtMac.Name = "txtMac";
            this.txtMac.ReadOnly = true;
            this.txtMac.Size = new System.Drawing.Size(160, 21);
            this.txtMac.TabIndex = 2;
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(12, 69);
            this.lblPort.Name = "lblPort";
            this.lblPort.Text = "Port";
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point(90, 66);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(160, 21);
            this.txtPort.TabIndex = 3;
            // 
            // lblNetmask
            // 
            this.lblNetmask.AutoSize = true;
            this.lblNetmask.Location = new System.Drawing.Point(12, 96);
            this.lblNetmask.Name = "lblNetmask";
            this.lblNetmask.Text = "NetMask";
            // 
            // txtNetmask
            // 
            this.txtNetmask.Location = new System.Drawing.Point(90, 93);
            this.txtNetmask.Name = "txtNetmask";
            this.txtNetmask.Size = new System.Drawing.Size(160, 21);
            this.txtNetmask.TabIndex = 4;
            // 
            // lblGateway
            // 
            this.lblGateway.AutoSize = true;
            this.lblGateway.Location = new System.Drawing.Point(12, 123);
            this.lblGateway.Name = "lblGateway";
            this.lblGateway.Text = "Gateway";
            // 
            // txtGateway
            // 
            this.txtGateway.Location = new System.Drawing.Point(90, 120);
            this.txtGateway.Name = "txtGateway";
            this.txtGateway.Size = new System.Drawing.Size(160, 21);
            this.txtGateway.TabIndex = 5;
            // 
            // btnSet
            // 
            this.btnSet.Location = new System.Drawing.Point(173, 152);
            this.btnSet.Name = "btnSet";
            this.btnSet.Size = new System.Drawing.Size(77, 22);
            this.btnSet.TabIndex = 6;
            this.btnSet.Text = "Set";
            this.btnSet.UseVisualStyleBackColor = true;
            this.btnSet.Click += new System.EventHandler(this.btnSet_Click);
            // 
            // SettingNet
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(264, 186);
            this.Controls.Add(this.lblIP);
            this.Controls.Add(this.txtIP);
            this.Controls.Add(this.lblMac);
            this.Controls.Add(this.txtMac);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.txtPort);
            this.Controls.Add(this.lblNetmask);
            this.Controls.Add(this.txtNetmask);
            this.Controls.Add(this.lblGateway);
            this.Controls.Add(this.txtGateway);
            this.Controls.Add(this.btnSet);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingNet";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SettingNet";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
