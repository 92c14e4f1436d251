/*
 * Drives Form1's scan and settings jobs end to end: it clicks the buttons, pumps the WinForms
 * message loop and reads the list view back as text. Each test gets a fresh form from the field
 * initializer. Dispose stops any scan and closes both UDP clients before disposing the form. The
 * double-click test opens a modal dialog, so timers ticking inside that dialog's loop fill in the
 * fields, press Set and close message boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ScanTool;
using Xunit;

// The jobs, through Form1 as Program.Main opens it. Run inside stubs/lan.sh, whose two stand-in
// devices answer the broadcast, under xvfb-run.
public class JobTests : IDisposable
{
    private readonly Form1 form = new Form1();

    /// <summary>
    /// Stop is clicked first so that a scan a test left running is ended before the UDP clients and
    /// the form are released.
    /// </summary>
    public void Dispose()
    {
        form.btnStop.PerformClick();
        form.UDPrece.Close();
        form.UDPsend.Close();
        form.Dispose();
    }

    /// <summary>
    /// Checks done while DoEvents handles pending messages and timer ticks, sleeping 20 ms between
    /// checks. The result is a final check, so it is true only if the condition holds by the
    /// deadline (8 s by default).
    /// </summary>
    private static bool PumpUntil(Func<bool> done, int seconds = 8)
    {
        DateTime deadline = DateTime.Now.AddSeconds(seconds);
        while (!done() && DateTime.Now < deadline)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        return done();
    }

    private string[] Rows()
    {
        return form.lsvTags.Items.Cast<ListViewItem>()
            .Select(row => string.Join(" ", row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)))
            .ToArray();
    }

    [Fact]
    public void StartOpensTheTitledForm()
    {
        Assert.Equal("ScanTool V1.1", form.Text);
    }

    [Fact]
    public void ScanListsEachDeviceOnceAndStopEndsIt()
    {
        form.Show();
        // The second round checks that a scan started after Stop lists the same two devices again.
        for (int scan = 0; scan < 2; scan++)
        {
            form.btnGetNetInfo.PerformClick();
            Assert.False(form.btnGetNetInfo.Enabled);
            Assert.True(PumpUntil(() => form.lsvTags.Items.Count == 2));
            // Another query goes out 5 s on; each device stays listed once.
            Assert.False(scan == 0 && PumpUntil(() => form.lsvTags.Items.Count > 2, 6));
            Assert.Contains("1 10.77.0.10 00-1A-2B-3C-4D-01 5000 255.255.255.0 10.77.0.254", Rows());
            Assert.Contains(Rows(), row => row.StartsWith("2 ") && row.Contains(" 00-1A-2B-3C-4D-02 "));
            form.btnStop.PerformClick();
            Assert.True(form.btnGetNetInfo.Enabled);
        }
    }

    [Fact]
    public void DoubleClickSendsNewSettingsToTheDevice()
    {
        form.Show();
        form.btnGetNetInfo.PerformClick();
        Assert.True(PumpUntil(() => form.lsvTags.Items.Count == 2));
        form.lsvTags.Items.Cast<ListViewItem>().Single(row => row.SubItems[2].Text == "00-1A-2B-3C-4D-02").Selected = true;

        List<string> messages = new List<string>();
        // Every 200 ms this timer finds open message boxes by type name, records their titles and
        // closes them, so the modal calls made by Set can return.
        System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 200 };
        closer.Tick += (sender, e) =>
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
            {
                messages.Add(box.Text);
                box.Close();
            }
        };
        closer.Start();
        DialogResult result = DialogResult.None;
        System.Windows.Forms.Timer fill = new System.Windows.Forms.Timer { Interval = 200 };
        fill.Tick += (sender, e) =>
        {
            // Ticks until SettingNet is open inside the double-click's modal loop, then stops
            // itself so the fill runs only once.
            SettingNet dialog = Application.OpenForms.OfType<SettingNet>().FirstOrDefault();
            if (dialog == null)
            {
                return;
            }
            fill.Stop();
            // No device has this MAC: no answer, a message, and the dialog stays open.
            string mac = dialog.Controls["txtMac"].Text;
            dialog.Controls["txtMac"].Text = "00-1A-2B-3C-4D-99";
            ((Button)dialog.Controls["btnSet"]).PerformClick();
            Assert.Equal(DialogResult.None, dialog.DialogResult);
            Assert.Equal(new[] { dialog.Text }, messages);
            dialog.Controls["txtMac"].Text = mac;
            dialog.Controls["txtIP"].Text = "10.77.0.21";
            dialog.Controls["txtPort"].Text = "7000";
            ((Button)dialog.Controls["btnSet"]).PerformClick();
            result = dialog.DialogResult;
        };
        fill.Start();
        // OnDoubleClick is protected, so reflection raises the list view's double-click. The call
        // returns only after the modal dialog closes, by which time fill has set result.
        typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(form.lsvTags, new object[] { EventArgs.Empty });
        Assert.Equal(DialogResult.OK, result);

        // A new scan shows device 2 at its new address and port, and device 1 unchanged.
        form.btnGetNetInfo.PerformClick();
        Assert.True(PumpUntil(() => form.lsvTags.Items.Count == 2));
        Assert.Contains(Rows(), row => row.EndsWith(" 10.77.0.21 00-1A-2B-3C-4D-02 7000 255.255.255.0 10.77.0.254"));
        Assert.Contains(Rows(), row => row.EndsWith(" 10.77.0.10 00-1A-2B-3C-4D-01 5000 255.255.255.0 10.77.0.254"));
    }
}
