using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Media;
using System.Net;
using System.Net.Sockets;
using System.IO;

namespace ScanTool
{
    public class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
            socketListen = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socketListen.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            this.Text = "ScanTool V1.1";
        }
        internal static readonly ushort GETNETINFO = 0x5f;

        public System.Windows.Forms.Button btnGetNetInfo;
        public System.Windows.Forms.Button btnStop;
        UdpClient UDPsend1 = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
        UdpClient UDPrece1 = new UdpClient(new IPEndPoint(IPAddress.Any, 5000));

        public UdpClient UDPsend
        {
            get
            {
                return UDPsend1;
            }
        }
        public UdpClient UDPrece
        {
            get
            {
                return UDPrece1;
            }
        }
        public udpclient Udpclient
        {
            get
            {
                return m_udpclient;
            }
        }

        private udpclient m_udpclient = new udpclient();
        private Thread receThread;
        private Thread sendThread;
        private int receThreadStarted;
        private int sendThreadStarted;
        private int m_iShowingTag;
        private int m_iPageIndex;
        private int m_iInvTagCount;
        private Dictionary<Byte[], NetInfo> m_tags = new Dictionary<Byte[], NetInfo>(1024, new TagCodeCompare());
        private List<NetInfo> m_tagList = new List<NetInfo>(1024);
        private int m_iPageLines = 256;
        private Socket socketListen;
        private ColumnHeader colNum;
        private ColumnHeader colIP;
        private ColumnHeader colMac;
        private ColumnHeader colPort;
        private ColumnHeader colNetmask;
        private ColumnHeader colGateway;
        private IContainer components;
        private SaveFileDialog sfd;
        public ListView lsvTags;
        private OpaqueCommand cmd = new OpaqueCommand();
        Panel panel1;

        private void btnGetNetInfo_Click(object sender, EventArgs e)
        {
            cmd.ShowOpaqueLayer(panel1, 125, true);
            lsvTags.Items.Clear();
            lock (m_tags)
            {
                m_tags.Clear();
                m_tagList.Clear();
            }


            if (receThreadStarted == 1 && sendThreadStarted == 1)
            {
                sendThread.Abort();
                receThread.Abort();
            }
            btnGetNetInfo.Enabled = false;
            if (UDPrece1.Client == null)
            {
                UDPsend1 = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
                UDPrece1 = new UdpClient(new IPEndPoint(IPAddress.Any, 5000));
            }
            receThread = new Thread(RecvThread);
            receThread.IsBackground = true;
            receThread.Start();
            sendThread = new Thread(SendThread);
            sendThread.IsBackground = true;
            sendThread.Start();
            receThreadStarted = 1;
            sendThreadStarted = 1;
        }

        private void SendThread()
        {
            Byte[] sendBytes = new Byte[8] { 0xcf, 0xff, 0x00, 0x5f, 0x01, 0x02, 0x34, 0x3e };
            IPEndPoint ipEnd = new IPEndPoint(IPAddress.Broadcast, 5000);
            while (true)
            {
                UDPsend.Send(sendBytes, sendBytes.Length, ipEnd);
                Thread.Sleep(5000);
            }
        }

        void ShowTag()
        {
            try
            {
                if (this.InvokeRequired)
                {
                    if (Interlocked.Exchange(ref m_iShowingTag, 1) == 1)
                    {
                        return;
                    }

                    BeginInvoke(new ThreadStart(ShowTag));
                    return;
                }

                ListViewItem[] items;
                Interlocked.Exchange(ref m_iShowingTag, 0);
                lock (m_tags)
                {
                    if (m_iPageLines == 0)
                    {
                        Interlocked.Exchange(ref m_iShowingTag, 0);
                        return;
                    }
                    int iAllCount = m_tagList.Count;
                    int iDisplayIndex = m_iPageIndex;
                    int iRemCount = iAllCount - m_iPageIndex;

                    items = new ListViewItem[m_iPageLines > iRemCount ? iRemCount : m_iPageLines];
                    for (int i = 0; i < m_iPageLines && iDisplayIndex < iAllCount;
                        i++, iDisplayIndex++)
                    {
                        NetInfo netInfo = m_tagList[iDisplayIndex];
                        ListViewItem lvi = new ListViewItem((iDisplayIndex + 1).ToString());
                        lvi.Tag = netInfo;
                        lvi.SubItems.Add(new IPAddress(netInfo.device_ip).ToString());
                        lvi.SubItems.Add(Util.HexArrayToString(netInfo.device_mac));
                        lvi.SubItems.Add(netInfo.device_port.ToString("D"));
                        lvi.SubItems.Add(new IPAddress(netInfo.device_netmask).ToString());
                        lvi.SubItems.Add(new IPAddress(netInfo.device_GateWay).ToString());
                        items[i] = lvi;
                    }
                }

               
                if (items.Length != lsvTags.Items.Count)
                {

                    lsvTags.Items.Clear();
                    lsvTags.Items.AddRange(items);
                }
                else
                {
                    for (int i = 0; i < items.Length; i++)
                    {
                        lsvTags.Items[i].SubItems[2].Text = items[i].SubItems[2].Text;
                        lsvTags.Items[i].SubItems[3].Text = items[i].SubItems[3].Text;
                        lsvTags.Items[i].SubItems[4].Text = items[i].SubItems[4].Text;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, this.Text);
                try
                {

                    Interlocked.Exchange(ref m_iShowingTag, 0);
                }
                catch
                {
                }
            }
        }


        void RecvThread()
        {
            String localIp = GetLocalIp();

            IPEndPoint point = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                var data = UDPrece.Receive(ref point);
                string ip = point.Address.ToString();
         

                if(!string.Equals(localIp,ip))
                {
                    if (Udpclient.ReadPack(data, GETNETINFO))
                    {
                        Byte[] netInfoBytes = new Byte[20];
                        if (data.Length >= 7 + 20)
                        {
                            Buffer.BlockCopy(data, 7, netInfoBytes, 0, 20);
                            NetInfo netinfo = Udpclient.ByteToStructure<NetInfo>(netInfoBytes);

                            lock (m_tags)
                            {
                                NetInfo newNetInfo;
                                if (m_tags.TryGetValue(netinfo.ip, out newNetInfo))
                                {
                                    continue;
                                }
                                else
                                {
                                    newNetInfo = new NetInfo(netinfo);
                                    m_tags.Add(netinfo.ip, newNetInfo);
                                    m_tagList.Add(newNetInfo);
                                    m_iInvTagCount++;
                                }
                            }

                            ShowTag();
                        }
                    }
                }
            }
        }
        public string GetLocalIp()
        {
            string localIp = string.Empty;
            IPHostEntry iPHostEntry = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ipaddress in iPHostEntry.AddressList)
            {
                if (ipaddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    localIp = ipaddress.ToString();
                }
            }
            return localIp;
        }
        private void lsvTags_DoubleClick(object sender, EventArgs e)
        {
            if (lsvTags.SelectedItems.Count > 0)
            {
                try
                {
                    NetInfo netinfo = new NetInfo();
                    string ip = lsvTags.SelectedItems[0].SubItems[1].Text;
                    string mac = lsvTags.SelectedItems[0].SubItems[2].Text;
                    string port = lsvTags.SelectedItems[0].SubItems[3].Text;
                    string netmask = lsvTags.SelectedItems[0].SubItems[4].Text;
                    string gateway = lsvTags.SelectedItems[0].SubItems[5].Text;

                    if (ip.Length == 0)
                    {
                        MessageBox.Show(this, "Please enter the read/write ip address ", this.Text);
                        return;
                    }
                    IPAddress ipAddress;
                    if (!IPAddress.TryParse(ip, out ipAddress))
                    {
                        MessageBox.Show(this, "IP address format error", this.Text);
                        return;
                    }
                    if (gateway.Length == 0)
                    {
                        MessageBox.Show(this, "Please enter the read/write ip address", this.Text);
                        return;
                    }
                    IPAddress gatewayAddress;
                    if (!IPAddress.TryParse(gateway, out gatewayAddress))
                    {
                        MessageBox.Show(this, "IP address format error", this.Text);
                        return;
                    }
                    if (netmask.Length == 0)
                    {
                        MessageBox.Show(this, "Please enter the read/write ip address", this.Text);
                        return;
                    }
                    IPAddress netmaskAddress;
                    if (!IPAddress.TryParse(netmask, out netmaskAddress))
                    {
                        MessageBox.Show(this, "IP address format error", this.Text);
                        return;
                    }
                    if (mac.Length == 0)
                    {
                        return;
                    }
                    if (port.Length == 0)
                    {
                        MessageBox.Show(this, "Wrong port format", this.Text);
                        return;
                    }

                    netinfo.device_ip = ipAddress.Address;
                    netinfo.device_mac = Util.HexArrayFromString(mac.Replace("-", ""));
                    netinfo.device_port = (UInt16)Util.NumberFromString(port);
                    netinfo.device_netmask = netmaskAddress.Address;
                    netinfo.device_GateWay = gatewayAddress.Address;


                    try
                    {
                        Stop_thread();
                        Close_socket();
                        cmd.HideOpaqueLayer();
                        using (SettingNet st = new SettingNet(netinfo))
                        {
                            if (!receThread.Join(500))
                            {
                                receThread.Abort();
                            }
                            if (!sendThread.Join(500))
                            {
                                sendThread.Abort();
                            }
                            if (st.ShowDialog(this) != DialogResult.OK)
                            {
                                st.UDPsend1.Close();
                                st.UDPrece1.Close();
                                return;
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, ex.Message, "Tips");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            Stop_thread();
            cmd.HideOpaqueLayer();
        }
        private void Stop_thread()
        {
            if (receThread != null)
                receThread.Abort();
            if (sendThread != null)
                sendThread.Abort();
            btnGetNetInfo.Enabled = true;
        }
        private void Close_socket()
        {
            UDPrece.Close();
            UDPsend.Close();
        }

        #region default
        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.btnGetNetInfo = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.lsvTags = new System.Windows.Forms.ListView();
            this.colNum = new System.Windows.Forms.ColumnHeader();
            this.colIP = new System.Windows.Forms.ColumnHeader();
            this.colMac = new System.Windows.Forms.ColumnHeader();
            this.colPort = new System.Windows.Forms.ColumnHeader();
            this.colNetmask = new System.Windows.Forms.ColumnHeader();
            this.colGateway = new System.Windows.Forms.ColumnHeader();
            this.sfd = new System.Windows.Forms.SaveFileDialog();
            this.panel1 = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // btnGetNetInfo
            // 
            this.btnGetNetInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnGetNetInfo.Location = new System.Drawing.Point(392, 10);
            this.btnGetNetInfo.Name = "btnGetNetInfo";
            this.btnGetNetInfo.Size = new System.Drawing.Size(77, 22);
            this.btnGetNetInfo.TabIndex = 15;
            this.btnGetNetInfo.Text = "start";
            this.btnGetNetInfo.UseVisualStyleBackColor = true;
            this.btnGetNetInfo.Click += new System.EventHandler(this.btnGetNetInfo_Click);
            // 
            // btnStop
            // 
            this.btnStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnStop.Location = new System.Drawing.Point(493, 10);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(77, 22);
            this.btnStop.TabIndex = 16;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // lsvTags
            // 
            this.lsvTags.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lsvTags.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colNum,
            this.colIP,
            this.colMac,
            this.colPort,
            this.colNetmask,
            this.colGateway});
            this.lsvTags.FullRowSelect = true;
            this.lsvTags.GridLines = true;
            this.lsvTags.HideSelection = false;
            this.lsvTags.Location = new System.Drawing.Point(10, 39);
            this.lsvTags.Name = "lsvTags";
            this.lsvTags.Size = new System.Drawing.Size(582, 311);
            this.lsvTags.TabIndex = 64;
            this.lsvTags.UseCompatibleStateImageBehavior = false;
            this.lsvTags.View = System.Windows.Forms.View.Details;
            this.lsvTags.DoubleClick += new System.EventHandler(this.lsvTags_DoubleClick);
            // 
            // colNum
            // 
            this.colNum.Tag = "activecolNum";
            this.colNum.Text = "No.";
            this.colNum.Width = 64;
            // 
            // colIP
            // 
            this.colIP.Tag = "activecolCode";
            this.colIP.Text = "IPaddr";
            this.colIP.Width = 151;
            // 
            // colMac
            // 
            this.colMac.Tag = "activecolCodeLen";
            this.colMac.Text = "Macaddr";
            this.colMac.Width = 95;
            // 
            // colPort
            // 
            this.colPort.Tag = "activecolCount";
            this.colPort.Text = "Port";
            this.colPort.Width = 98;
            // 
            // colNetmask
            // 
            this.colNetmask.Tag = "colRssia";
            this.colNetmask.Text = "NetMask";
            this.colNetmask.Width = 82;
            // 
            // colGateway
            // 
            this.colGateway.Tag = "activecolCw";
            this.colGateway.Text = "Gateway";
            this.colGateway.Width = 161;
            // 
            // sfd
            // 
            this.sfd.Filter = "*.txt|*.txt|*.*|*.*";
            // 
            // panel1
            // 
            this.panel1.Location = new System.Drawing.Point(307, 1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(39, 36);
            this.panel1.TabIndex = 65;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 360);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.lsvTags);
            this.Controls.Add(this.btnGetNetInfo);
            this.Controls.Add(this.btnStop);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "Form1";
            this.Text = "Form1";
            this.ResumeLayout(false);

        }

        #endregion
        #endregion
    }
}
