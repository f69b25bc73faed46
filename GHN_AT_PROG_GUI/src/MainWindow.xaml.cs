/*
 * Runs a WPF window with nine fixed device panels through a DLL_LIB instance. Each panel has three
 * channels, and each channel has an attenuation drop-down (1 to 100) and a slope-filter check box.
 * Loading the window or pressing Refresh queries the devices and fills one panel per device. A
 * user change sends SetAttn or SetSlopeFilter for that panel's stored user ID, and the Edit button
 * renames a device. Controls are found by the name pattern prefix_panel_channel, so the XAML names
 * must follow it. The status label is driven by UpdateConsole and by the timed
 * OnSucessReceived/OnFailReceived pair, and most handlers share retValue.
 */
using GHN_AT_PROG_LIB;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GHN_AT_PROG_GUI
{
    public partial class MainWindow : Window
    {
        // Device Information
        DLL_LIB dllClass = new DLL_LIB();
        /// <summary>
        /// Filled by GetDeviceCount through ref in GetDeviceInfoUI; being static, it is shared by
        /// every MainWindow instance.
        /// </summary>
        static uint DeviceCount = 0;
        /// <summary>
        /// Starts empty and is replaced by each refresh that finds devices; entry idx feeds panel
        /// idx.
        /// </summary>
        DLL_LIB.DeviceInfo[] deviceInfo = new DLL_LIB.DeviceInfo[0];

        // Initializations
        DLL_LIB.ErrorCode retValue;
        /// <summary>
        /// Static so the UserIDNumHeader field initializer can use it; it is also the bound of
        /// every panel loop (indexes 0 to 8).
        /// </summary>
        static int MaxDevices = 9;
        /// <summary>
        /// Channels are numbered from 1, so channel loops run from 1 to MaxChannel inclusive,
        /// matching control names ending _1 to _3.
        /// </summary>
        int MaxChannel = 3;
        /// <summary>
        /// Each drop-down gets the ints 1 to MaxAttnValue, so the item at index i is the value i+1:
        /// index 24 holds 25.
        /// </summary>
        int MaxAttnValue = 100;
        /// <summary>
        /// Index of the drop-down's selection before a user change, or -2 when there was none; the
        /// rollback in SetAttnSelection_Click reads it.
        /// </summary>
        int SelectedAttnValue;
        /// <summary>
        /// Holds "ok" or "cancel" from the last input box, or "" if building or showing it threw;
        /// it keeps its value between dialogs.
        /// </summary>
        string dialogResultTag = "";

        /// <summary>
        /// User ID per panel, written by GetDeviceInfoUI and by a successful Edit; attenuation and
        /// slope commands for panel idx address UserIDNumHeader[idx]. Entries stay null until their
        /// panel is filled.
        /// </summary>
        string[] UserIDNumHeader = new string[MaxDevices];

        public MainWindow()
        {
            try
            {
                InitializeComponent();
                // The drop-downs are filled before any device is read, so the SelectedItem
                // assignments in GetDeviceInfoUI have items to match.
                CreateDropdownOptions();
                SetFooterVersion();
            }
            catch (Exception)
            {
                // Any failure while building the window shows Fail for three seconds and leaves
                // the window as far as it got.
                OnFailReceived();
                return;
            }
        }
        private void SetFooterVersion()
        {
            try
            {
                Version allVersionDetails = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                var majorVersion = allVersionDetails.Major;
                var minorVersion = allVersionDetails.Minor;
                var buildVersion = allVersionDetails.Build;
                string currentVersion = majorVersion + "." + minorVersion + "." + buildVersion;
                TextBlock footerTxtBlk = this.FindName("tbFooter") as TextBlock;
                // If tbFooter is missing, the as-cast yields null and the resulting exception is
                // swallowed, leaving the footer as the XAML defines it.
                footerTxtBlk.Text = "www.vendor.example | support@vendor.example | Revision " + currentVersion;
            }
            catch (Exception)
            {
                //ignore
            }
        }
        private void CreateDropdownOptions()
        {
            try
            {
                // Every panel starts in the no-device state: the disabled edit button is shown and
                // all inputs are disabled.
                for (int idx = 0; idx < MaxDevices; idx++)
                {
                    Button editEnButtons = this.FindName("editEnableBtn_" + idx) as Button;
                    Button editDisButtons = this.FindName("editDisableBtn_" + idx) as Button;
                    editEnButtons.Visibility = Visibility.Hidden;
                    editDisButtons.Visibility = Visibility.Visible;
                    for (int jx = 1; jx <= MaxChannel; jx++)
                    {
                        // The combo and check box are looked up inside the value loop, so each kx
                        // from 1 to 100 is added to the same combo.
                        for (int kx = 1; kx <= MaxAttnValue; kx++)
                        {
                            ComboBox attn = this.FindName("cbo_" + idx + "_" + jx) as ComboBox;
                            // Items are boxed ints, so SelectedItem assignments and Items.IndexOf
                            // elsewhere match by int equality.
                            attn.Items.Add(kx);
                            attn.IsEnabled = false;
                            CheckBox slopeState = this.FindName("cb_" + idx + "_" + jx) as CheckBox;
                            slopeState.IsEnabled = false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                OnFailReceived();
                return;
            }
        }
        /// <summary>
        /// Puts every panel back to the no-device state before a refresh; UserIDNumHeader keeps its
        /// old entries.
        /// </summary>
        private void DisableUIElementsAll()
        {
            try
            {
                // Refresh stays disabled until GetDeviceInfoUI re-enables it at its end.
                btnRefresh.IsEnabled = false;
                for (int idx = 0; idx < MaxDevices; idx++)
                {
                    TextBlock devLbl = this.FindName("tb_" + idx) as TextBlock;
                    TextBlock devName = this.FindName("tbDeviceName_" + idx) as TextBlock;
                    TextBlock attnLbl = this.FindName("tbSelAttn_" + idx) as TextBlock;
                    TextBlock sfLbl = this.FindName("tbSelSF_" + idx) as TextBlock;
                    Button editEnButtons = this.FindName("editEnableBtn_" + idx) as Button;
                    Button editDisButtons = this.FindName("editDisableBtn_" + idx) as Button;
                    editEnButtons.Visibility = Visibility.Hidden;
                    editDisButtons.Visibility = Visibility.Visible;
                    devName.Text = "Device# Unknown";
                    attnLbl.Foreground = Brushes.Silver;
                    sfLbl.Foreground = Brushes.Silver;
                    devLbl.Foreground = Brushes.Silver;

                    for (int jx = 1; jx <= MaxChannel; jx++)
                    {
                        ComboBox atten = this.FindName("cbo_" + idx + "_" + jx) as ComboBox;
                        atten.SelectedIndex = -1;
                        atten.IsEnabled = false;
                        CheckBox sfChx = this.FindName("cb_" + idx + "_" + jx) as CheckBox;
                        sfChx.IsChecked = false;
                        sfChx.Foreground = Brushes.Silver;
                        sfChx.IsEnabled = false;
                    }
                }
            }
            catch (Exception)
            {
                OnFailReceived();
                return;
            }
        }
        /// <summary>
        /// Queries the devices, fills one panel per device up to MaxDevices, shows Success or Fail,
        /// re-enables Refresh and returns the resulting code.
        /// </summary>
        private DLL_LIB.ErrorCode GetDeviceInfoUI()
        {
            try
            {
                // Search all USB devices
                retValue = dllClass.Refresh();
                // Each step runs only if the previous one returned OK, so the first failing code
                // is the one returned.
                if (retValue == DLL_LIB.ErrorCode.OK)
                {
                    // GET COUNT
                    retValue = dllClass.GetDeviceCount(ref DeviceCount);
                }

                // NO DEVICE is not an error
                if (retValue == DLL_LIB.ErrorCode.OK && DeviceCount != 0)
                {
                    // GET INFO
                    deviceInfo = new DLL_LIB.DeviceInfo[DeviceCount * 6];
                    // The array holds six entries per device before the call fills it: 2 devices
                    // give 12 entries, of which the panels read entries 0 and 1.
                    retValue = dllClass.GetDeviceInfoAll(ref deviceInfo);
                }

                // With zero devices retValue stays OK, no panel is filled and Success is shown.
                if (retValue == DLL_LIB.ErrorCode.OK)
                {
                    // SET UI. Only panels 0 to 8 are in the XAML, so devices past the ninth get none.
                    for (int idx = 0; idx < DeviceCount && idx < MaxDevices; idx++)
                    {
                        TextBlock devLbl = this.FindName("tb_" + idx) as TextBlock;
                        TextBlock devName = this.FindName("tbDeviceName_" + idx) as TextBlock;
                        TextBlock attnLbl = this.FindName("tbSelAttn_" + idx) as TextBlock;
                        TextBlock sfLbl = this.FindName("tbSelSF_" + idx) as TextBlock;
                        ComboBox comboBox1 = this.FindName("cbo_" + idx + "_1") as ComboBox;
                        ComboBox comboBox2 = this.FindName("cbo_" + idx + "_2") as ComboBox;
                        ComboBox comboBox3 = this.FindName("cbo_" + idx + "_3") as ComboBox;
                        CheckBox check1 = this.FindName("cb_" + idx + "_1") as CheckBox;
                        CheckBox check2 = this.FindName("cb_" + idx + "_2") as CheckBox;
                        CheckBox check3 = this.FindName("cb_" + idx + "_3") as CheckBox;
                        Button editEnButtons = this.FindName("editEnableBtn_" + idx) as Button;
                        Button editDisButtons = this.FindName("editDisableBtn_" + idx) as Button;
                        editEnButtons.Visibility = Visibility.Visible;
                        editDisButtons.Visibility = Visibility.Hidden;

                        for (int jx = 1; jx <= MaxChannel; jx++)
                        {
                            ComboBox attn = this.FindName("cbo_" + idx + "_" + jx) as ComboBox;
                            attn.IsEnabled = true;
                            CheckBox sfChx = this.FindName("cb_" + idx + "_" + jx) as CheckBox;
                            sfChx.IsEnabled = true;
                        }
                        // Panel idx is tied to deviceInfo[idx].
                        UserIDNumHeader[idx] = new string(deviceInfo[idx].userIDNum);
                        devLbl.Foreground = Brushes.Black;

                        check1.Foreground = Brushes.Black;
                        check2.Foreground = Brushes.Black;
                        check3.Foreground = Brushes.Black;
                        devName.Text = "Device# " + UserIDNumHeader[idx];
                        attnLbl.Foreground = Brushes.DeepSkyBlue;
                        sfLbl.Foreground = Brushes.DeepSkyBlue;
                        // Matched against the int items 1 to 100 added by CreateDropdownOptions.
                        comboBox1.SelectedItem = deviceInfo[idx].attnCh1;
                        comboBox2.SelectedItem = deviceInfo[idx].attnCh2;
                        comboBox3.SelectedItem = deviceInfo[idx].attnCh3;
                        check1.IsEnabled = true;
                        // Convert.ToBoolean checks the box for any nonzero state and unchecks it
                        // for zero.
                        check1.IsChecked = Convert.ToBoolean(deviceInfo[idx].slopeStateCh1);
                        check2.IsEnabled = true;
                        check2.IsChecked = Convert.ToBoolean(deviceInfo[idx].slopeStateCh2);
                        check3.IsEnabled = true;
                        check3.IsChecked = Convert.ToBoolean(deviceInfo[idx].slopeStateCh3);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, such as a missing control, becomes ERROR so the Fail path below
                // runs.
                retValue = DLL_LIB.ErrorCode.ERROR;
            }

            if (retValue == DLL_LIB.ErrorCode.OK)
            {
                OnSucessReceived();
            }
            else
            {
                OnFailReceived();
            }
            // Runs on both the success and failure paths, so Refresh is usable again either way.
            btnRefresh.IsEnabled = true;
            return retValue;
        }
        /// <summary>
        /// Records the selection index when the drop-down opens, so a failed SetAttn can restore
        /// it; -2 marks no selection and is kept apart from SelectedIndex's own -1.
        /// </summary>
        private void SetAttnOpen_Click(object sender, EventArgs e)
        {
            try
            {
                ComboBox comboInfo = sender as ComboBox;
                SelectedAttnValue = -2;
                if (comboInfo.SelectedItem != null)
                {
                    SelectedAttnValue = comboInfo.SelectedIndex;
                }
            }
            catch (Exception)
            {
                OnFailReceived();
            }
        }
        /// <summary>
        /// Sends the newly selected value for one panel and channel, deferring the device call and
        /// undoing the selection when the call fails.
        /// </summary>
        private void SetAttnSelection_Click(object sender, EventArgs e)
        {
            try
            {
                // Get command element
                ComboBox comboInfo = sender as ComboBox;
                // SelectionChanged also fires when code sets SelectedItem or SelectedIndex, as in
                // the refresh, the reset to -1 and the rollback below. Only a change made by the
                // user, through an open drop-down or with the keys in the focused closed box, sends
                // a command to the device.
                if (comboInfo.IsDropDownOpen || comboInfo.IsKeyboardFocused)
                {
                    // Update UI
                    UpdateConsole("Busy");
                    // A change made with the keys opens no drop-down, so the selection it replaced
                    // is recorded here for the rollback.
                    if (!comboInfo.IsDropDownOpen)
                    {
                        System.Collections.IList removedItems = ((SelectionChangedEventArgs)e).RemovedItems;
                        // Moving from 25 to 26 with an arrow key gives RemovedItems [25], so
                        // SelectedAttnValue becomes 24; with nothing removed it becomes -2.
                        SelectedAttnValue = removedItems.Count > 0 ? comboInfo.Items.IndexOf(removedItems[0]) : -2;
                    }
                    // Background priority is below rendering, so the Busy text can be drawn before
                    // the device call blocks the UI thread; SelectedAttnValue is read only when
                    // the lambda runs.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Get command element
                        string[] deviceAtten = comboInfo.Name.Split('_');
                        
                        // The device is addressed by the user ID stored for that panel by the last
                        // refresh or successful Edit, not by what the label currently shows.
                        List<string> userIDNums = new List<string> { UserIDNumHeader[Int32.Parse(deviceAtten[1])] };
                        // A name such as cbo_4_2 splits into cbo, 4 and 2, giving panel 4's user
                        // ID on the line above and channel 2 here.
                        List<int> ch = new List<int> { Int32.Parse(deviceAtten[2]) };
                        // The item itself is sent, not its index: index 24 sends 25.
                        int attn = Int32.Parse(comboInfo.SelectedItem.ToString());
                        retValue = dllClass.SetAttn(userIDNums, ch, attn);
                        if (retValue != DLL_LIB.ErrorCode.OK)
                        {
                            OnFailReceived();
                            // Puts back the selection from before the change, or clears it if there
                            // was none, so the box keeps showing the device's last confirmed value.
                            // The box may still have the focus, so the handler is off meanwhile and
                            // the rollback sends nothing.
                            comboInfo.SelectionChanged -= SetAttnSelection_Click;
                            // -2, from SetAttnOpen_Click or from an empty RemovedItems, maps to
                            // -1, which clears the box.
                            if (SelectedAttnValue != -2)
                            {
                                comboInfo.SelectedIndex = SelectedAttnValue;
                            }
                            else
                            {
                                comboInfo.SelectedIndex = -1;
                            }
                            comboInfo.SelectionChanged += SetAttnSelection_Click;
                            return;
                        }
                        OnSucessReceived();
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
            }
            catch (Exception)
            {
                OnFailReceived();
                return;
            }
        }

        /// <summary>
        /// Clears every panel at once, then defers the device query so the cleared panels and the
        /// Busy text can render first.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Update UI
                UpdateConsole("Busy");
                // Selections are reset with the drop-downs closed and the focus on the Refresh
                // button, so these changes send nothing to the devices.
                DisableUIElementsAll();

                // Clear UI && Get info
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    GetDeviceInfoUI();
                }), System.Windows.Threading.DispatcherPriority.Background);
           }
            catch (Exception)
            {
                // A failure here sets Fail directly, without the timed return to Ready used
                // elsewhere.
                txtConsole.Content = "Fail";
                return;
            }
        }

        /// <summary>
        /// Sends the check box state as "on" or "off" to one channel, and flips the box back if the
        /// device call fails.
        /// </summary>
        private void SlopeFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Update UI
                UpdateConsole("Busy");
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Get command element
                    CheckBox sfInfo = sender as CheckBox;

                    // Get command element
                    string[] deviceSf = sfInfo.Name.Split('_');
                    // A name such as cb_0_3 addresses panel 0's user ID and channel 3.
                    List<string> userIDNums = new List<string> { UserIDNumHeader[Int32.Parse(deviceSf[1])] };
                    List<int> ch = new List<int> { Int32.Parse(deviceSf[2]) };
                    string sfState;
                    // IsChecked is a bool?, and only true counts as on, so a null state sends off.
                    if (sfInfo.IsChecked == true)
                    {
                        sfState = "on";
                    }
                    else
                    {
                        sfState = "off";
                    }
                    retValue = dllClass.SetSlopeFilter(userIDNums, ch, sfState);
                    if (retValue != DLL_LIB.ErrorCode.OK)
                    {
                        OnFailReceived();
                        // Setting the opposite of what was sent returns the box to its state
                        // before the user's click.
                        if (sfInfo.IsChecked == true)
                        {
                            sfInfo.IsChecked = false;
                        }
                        else
                        {
                            sfInfo.IsChecked = true;
                        }
                        return;
                    }
                    OnSucessReceived();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception)
            {
                OnFailReceived();
                return;
            }
        }
        /// <summary>
        /// Maps the four known messages to label text and colour; any other string leaves the label
        /// unchanged. Calls from other threads come through Dispatcher.Invoke.
        /// </summary>
        public void UpdateConsole(string message)
        {

            try
            {
                switch (message)
                {
                    case "Ready":
                        {
                            txtConsole.Content = "Ready";
                            txtConsole.Foreground = Brushes.Black;
                            break;
                        }
                    case "Success":
                        {
                            txtConsole.Content = "Success";
                            txtConsole.Foreground = Brushes.Green;
                            break;
                        }
                    case "Busy":
                        {
                            txtConsole.Content = "Busy";
                            txtConsole.Foreground = Brushes.Black;
                            break;
                        }
                    case "Fail":
                        {
                            txtConsole.Content = "Fail";
                            txtConsole.Foreground = Brushes.Red;
                            break;
                        }
                }
            }
            catch (Exception)
            {
                OnFailReceived();
            }
        }
        /// <summary>
        /// Shows Success and waits three seconds on a thread-pool thread so the UI stays
        /// responsive, then shows Ready; both updates are marshalled to the UI thread with
        /// Dispatcher.Invoke.
        /// </summary>
        private void OnSucessReceived()
        {
            try
            {
                ThreadPool.QueueUserWorkItem(o =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        UpdateConsole("Success");
                    });

                    // Each call has its own wait, so a Ready from an earlier call can replace a
                    // status set by a later call within those three seconds.
                    Thread.Sleep(3000);

                    this.Dispatcher.Invoke(() =>
                    {
                        UpdateConsole("Ready");
                    });
                });
            }
            catch (Exception)
            {
                UpdateConsole("Fail");
                return;
            }
        }
        /// <summary>
        /// Same timed sequence as OnSucessReceived, but with Fail in red; handlers use it for both
        /// device errors and caught exceptions.
        /// </summary>
        private void OnFailReceived()
        {
            try
            {
                ThreadPool.QueueUserWorkItem(o =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        UpdateConsole("Fail");
                    });

                    Thread.Sleep(3000);

                    this.Dispatcher.Invoke(() =>
                    {
                        UpdateConsole("Ready");
                    });
                });
            }
            catch (Exception)
            {
                UpdateConsole("Fail");
                return;
            }

        }
        /// <summary>
        /// Queries the devices directly when the window loads, without the panel reset
        /// Refresh_Click does first; GetDeviceInfoUI reports its own status.
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            try
            {
                retValue = GetDeviceInfoUI();
            }
            catch (Exception)
            {
                OnFailReceived();
            }
        }

        private void onEditBtnClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // String old user ID
                Button btnEditClickInfo = sender as Button;
                // A name such as editEnableBtn_4 gives panel index "4" in btnClickTag[1].
                string[] btnClickTag = btnEditClickInfo.Name.Split('_');
                TextBlock tbDeviceNameObj = this.FindName("tbDeviceName_" + btnClickTag[1]) as TextBlock;
                // The old ID comes from the label text "Device# X", as the token after the first
                // space, not from UserIDNumHeader.
                string[] readOldUserID = tbDeviceNameObj.Text.Split(' ');
                string oldUserID = readOldUserID[1];

                // Get input string
                string newUserIDValue = "";
                string newUserID = "";
                // newUserIDValue starts empty, so the box opens blank; the returned string is the
                // same value stored in dialogResultTag.
                string dialogResult = setUserIDInputBox("Set User ID", "Enter new User ID for #" + oldUserID, ref newUserIDValue);
                if (dialogResult == "ok")
                {
                    UpdateConsole("Busy");
                    newUserID = newUserIDValue;
                }
                
                // OK with an empty ID reports Fail and sends nothing.
                if (newUserID == "" && dialogResultTag == "ok")
                {
                    OnFailReceived();
                }
                // The close box and Esc also give cancel, which only restores Ready.
                if (dialogResultTag == "cancel")
                {
                    UpdateConsole("Ready");
                }

                // Send UART command
                if (newUserID != "")
                {
                    // Deferred like the other commands; on success the label and UserIDNumHeader
                    // both take the new ID, so later attenuation and slope commands for this panel
                    // address it.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        retValue = dllClass.SetUserIDNum(oldUserID, newUserID);
                        if (retValue == DLL_LIB.ErrorCode.OK)
                        {
                            tbDeviceNameObj.Text = "Device# " + newUserID;
                            UserIDNumHeader[Int32.Parse(btnClickTag[1])] = newUserID;
                            OnSucessReceived();
                            return;
                        }
                        OnFailReceived();
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
            }
            catch (Exception)
            {
                OnFailReceived();
                return;
            }
        }
        /// <summary>
        /// Builds and shows a modal Windows Forms input box and writes the typed text back through
        /// newUserIDValue whichever button closed it. Returns "ok", "cancel", or "" after an
        /// exception.
        /// </summary>
        public string setUserIDInputBox(string title, string promptText, ref string newUserIDValue)
        {
            try
            {
                System.Windows.Forms.Form form = new System.Windows.Forms.Form();
                System.Windows.Forms.Label label = new System.Windows.Forms.Label();
                System.Windows.Forms.TextBox textBox = new System.Windows.Forms.TextBox();
                System.Windows.Forms.Button buttonOk = new System.Windows.Forms.Button();
                System.Windows.Forms.Button buttonCancel = new System.Windows.Forms.Button();

                form.Font = new System.Drawing.Font(form.Font, System.Drawing.FontStyle.Bold);
                form.Text = title;
                // Child controls take the form's final font, the regular one.
                form.Font = new System.Drawing.Font(form.Font, System.Drawing.FontStyle.Regular);
                label.Text = promptText;
                textBox.Text = newUserIDValue;
                buttonOk.Text = "OK";
                buttonCancel.Text = "CANCEL";
                buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
                buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                label.SetBounds(4, 15, 367, 8);
                textBox.SetBounds(5, 35, 367, 15);
                buttonOk.SetBounds(200, 67, 80, 30);

                buttonOk.BackColor = System.Drawing.Color.DeepSkyBlue;
                buttonCancel.BackColor = System.Drawing.Color.DeepSkyBlue;
                buttonCancel.SetBounds(290, 67, 80, 30);

                label.AutoSize = true;
                // Adding Right to the default Top and Left anchors lets the text box stretch or
                // shrink with the form's width.
                textBox.Anchor |= System.Windows.Forms.AnchorStyles.Right;
                buttonOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
                buttonOk.Cursor = System.Windows.Forms.Cursors.Hand;
                buttonOk.Padding = new System.Windows.Forms.Padding(4);
                buttonOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                buttonOk.FlatAppearance.BorderSize = 0;
                buttonOk.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(0, 255, 255, 255);

                buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
                buttonCancel.Cursor = System.Windows.Forms.Cursors.Hand;
                buttonCancel.Padding = new System.Windows.Forms.Padding(4);
                buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                buttonCancel.FlatAppearance.BorderSize = 0;
                buttonCancel.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(0, 255, 255, 255);

                form.ClientSize = new System.Drawing.Size(396, 107);
                form.Controls.AddRange(new System.Windows.Forms.Control[] { label, textBox, buttonOk, buttonCancel });
                // The label auto-sizes to its prompt; one ending at x=200 gives max(300, 210) =
                // 300, and the right-anchored buttons move 96 left from 200 and 290 to 104 and
                // 194.
                form.ClientSize = new System.Drawing.Size(Math.Max(300, label.Right + 10), form.ClientSize.Height);
                form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                form.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                // Enter presses OK and Esc presses CANCEL.
                form.AcceptButton = buttonOk;
                form.CancelButton = buttonCancel;

                // Blocks until a button or the close box ends the dialog; the close box yields
                // Cancel.
                System.Windows.Forms.DialogResult dialogResult = form.ShowDialog();
                // Read before Dispose, while the text box still exists.
                newUserIDValue = textBox.Text;
                // Disposing the form releases its controls' handles; its font is released after.
                System.Drawing.Font formFont = form.Font;
                form.Dispose();
                formFont.Dispose();
                if (dialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    dialogResultTag = "ok";
                }
                else if (dialogResult == System.Windows.Forms.DialogResult.Cancel)
                {
                    dialogResultTag = "cancel";
                }
            }
            catch (Exception)
            {
                // An exception yields "", which onEditBtnClicked treats as neither ok nor cancel,
                // so it shows no status and sends no command.
                dialogResultTag = "";
            }
            return dialogResultTag;
        }
    }
}
