/*
 * Shows a device's interface user options in a WPF control and writes the user's changes back to
 * it, using GetValue and SetValue on the InterfaceUserOptions module with IUOKeys codes. Refresh
 * reads the current values and the availability flags. It fills the combo boxes with name strings,
 * sets the check boxes, and shows or collapses each option's panel. It leaves an open drop-down
 * and a focused pulse-time box alone, so it can run again while the user is editing. The
 * drop-down, check-box and button handlers turn the chosen strings or states back into values and
 * send them to the device. The pulse-time box is filtered as the user types, turns yellow when out
 * of range, and its value is range-checked again on apply.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;
using Arrti;
using Logging;

namespace GALTALIX.ConfigurePages
{
    public partial class InterfaceUserOptions : UserControl
    {
        /// <summary>
        /// Device all reads and writes go through; when it is null, Refresh does nothing.
        /// </summary>
        private ArrtiDevice Arrti;

        /// <summary>
        /// InitializeComponent has to run first so the named controls exist before Refresh fills
        /// them.
        /// </summary>
        public InterfaceUserOptions(ArrtiDevice arrtiRef)
        {
            InitializeComponent();
            this.Arrti = arrtiRef;
            this.Refresh();
        }

        public void Refresh()
        {
            if (this.Arrti == null)
            {
                return;
            }

            // The current 12V mode is read before anything else because both the drop-down
            // selection and the pulse-time panel's visibility depend on it.
            ArrtiDevice.IUOProg12VOutModeValues setting = (ArrtiDevice.IUOProg12VOutModeValues)this.Arrti.GetValue(ArrtiDevice.ArrtiModules.InterfaceUserOptions, (int)ArrtiDevice.IUOKeys.GetProg12VOut);
            // While the list is open it is not rebuilt, so the items the user is choosing from are
            // not cleared under them.
            if (this.Prog12VOptions.IsDropDownOpen == false)
            {
                ArrtiDevice.IUOProg12VOutModeValues[] options = (ArrtiDevice.IUOProg12VOutModeValues[])this.Arrti.GetValue(ArrtiDevice.ArrtiModules.InterfaceUserOptions, (int)ArrtiDevice.IUOKeys.GetAllAvailableProg12VOutModes);
                // Items are removed from the last index down so the remaining indices stay valid
                // during removal.
                for (int i = (this.Prog12VOptions.Items.Count - 1); i >= 0; --i)
                {
                    this.Prog12VOptions.Items.RemoveAt(i);
                }
                foreach (ArrtiDevice.IUOProg12VOutModeValues o in options)
                {
                    this.Prog12VOptions.Items.Add(o.ToString());
                }
                // Items are enum names, so the device setting is found by its name; if it is not
                // among the offered modes, IndexOf gives -1 and nothing is selected.
                this.Prog12VOptions.SelectedIndex = this.Prog12VOptions.Items.IndexOf(setting.ToString());
                LogFile.WriteToLog("Prog12VOutput selected: " + this.Prog12VOptions.SelectedIndex);
            }

            // Panel visibility here follows the device's stored mode, not the combo's current
            // selection.
            if (setting == ArrtiDevice.IUOProg12VOutModeValues.Pulsed)
            {
                this.DP_SwcPulseTime.Visibility = Visibility.Visible;
                // The box is left alone while focused so a value being typed is not overwritten by
                // the device value.
                if (this.PulseTimeTextBox.IsFocused == false)
                {
                    double pulseTime = (double)Arrti.GetValue(ArrtiDevice.ArrtiModules.InterfaceUserOptions, (int)ArrtiDevice.IUOKeys.GetSwcPulseTime);
                    this.PulseTimeTextBox.Text = pulseTime.ToString();
                }
            }
            else
            {
                this.DP_SwcPulseTime.Visibility = Visibility.Collapsed;
            }

            // When the device reports the option unavailable, the panel is collapsed and its combo
            // is not touched.
            if ((bool)Arrti.GetValue(ArrtiDevice.ArrtiModules.InterfaceUserOptions, (int)ArrtiDevice.IUOKeys.PionnerPBLogicAvail))
            {
                this.DP_Pioneer.Visibility = Visibility.Visible;
                if (this.PioneerPbOptions.IsDropDownOpen == false)
                {
                    for (int i = (this.PioneerPbOptions.Items.Count - 1); i >= 0; --i)
                    {
                        this.PioneerPbOptions.Items.RemoveAt(i);
                    }
                    // These exact strings are what the drop-down handler compares against "On", so
                    // they must stay in step.
                    this.PioneerPbOptions.Items.Add("On");
                    this.PioneerPbOptions.Items.Add("Off");
                    bool pioneer = (bool)Arrti.GetValue(ArrtiDevice.ArrtiModules.InterfaceUserOptions, (int)ArrtiDevice.IUOKeys.GetPioneerPBMode);
                    this.PioneerPbOptions.SelectedIndex = this.PioneerPbOptions.Items.IndexOf(pioneer ? "On" : "Off");
                    LogFile.WriteToLog("PioneerPb selected: " + this.PioneerPbOptions.SelectedIndex);
                }
            }
            else
            {
                this.DP_Pioneer.Visibility = Visibility.Collapsed;
                LogFile.WriteToLog("Pioneer PB not available");
            }

            if ((bool)Arrti.GetValue(ArrtiDevice.ArrtiModules.InterfaceUserOptions, (int)ArrtiDevice.IUOKeys.ChimeVolumeAvail))
            {
                this.DP_ChimeVolume.Visibility = Visibility.Visible;
                if (this.ChimeVolumeOptions.IsDropDownOpen == false)
                {
                    for (int i = (this.ChimeVolumeOptions.Items.Count - 1); i >= 0; --i)
                    {
                        this.ChimeVolumeOptions.Items.RemoveAt(i);
                    }
                    // Entries are enum names so Enum.Parse in the drop-down handler can turn the
                    // selection back into the value.
                    this.ChimeVolumeOptions.Items.Add(ArrtiDevice.IUOChimeVolumeValues.Normal.ToString());
                    this.ChimeVolumeOptions.Items.Add(ArrtiDevice.IUOChimeVolumeValues.High.ToString());
                    ArrtiDevice.IUOChimeVolumeValues chime = (ArrtiDevice.IUOChimeVolumeValues)Arrti.GetValue(ArrtiDevice.ArrtiModules.InterfaceUserOptions, (int)ArrtiDevice.IUOKeys.GetChimeVolume);
                    this.ChimeVolumeOptions.SelectedIndex = this.ChimeVolumeOptions.Items.IndexOf(chime.ToString());
                    LogFile.WriteToLog("ChimeVolume selected: " + this.ChimeVolumeOptions.SelectedIndex);
                }
            }
            else
            {
                this.DP_ChimeVolume.Visibility = Visibility.Collapsed;
            }

            if ((bool)Arrti.GetValue(ArrtiDevice.ArrtiModules.InterfaceUserOptions, (int)ArrtiDevice.IUOKeys.RealTimeFadeAvail))
            {
                this.DP_Fade.Visibility = Visibility.Visible;
                // Check boxes have no open-state guard and are overwritten with the device value
                // on every refresh.
                this.ChkB_Fade.IsChecked = (bool)Arrti.GetValue(ArrtiDevice.ArrtiModules.InterfaceUserOptions, (int)ArrtiDevice.IUOKeys.GetRealTimeFade);
            }
            else
            {
                this.DP_Fade.Visibility = Visibility.Collapsed;
            }

            if ((bool)Arrti.GetValue(ArrtiDevice.ArrtiModules.InterfaceUserOptions, (int)ArrtiDevice.IUOKeys.HvacControlAvail))
            {
                this.DP_Hvac.Visibility = Visibility.Visible;
                this.ChkB_Hvac.IsChecked = (bool)Arrti.GetValue(ArrtiDevice.ArrtiModules.InterfaceUserOptions, (int)ArrtiDevice.IUOKeys.GetHvacControl);
            }
            else
            {
                this.DP_Hvac.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Runs on every close, even when the selection did not change, so the current mode is
        /// written to the device again. The item text is parsed back with Enum.Parse, which relies
        /// on Refresh having filled the list with enum names.
        /// </summary>
        private void Prog12VOptions_DropDownClosed(object sender, EventArgs e)
        {
            LogFile.WriteToLog("Prog12VOutput Changed");
            if (this.Prog12VOptions.SelectedItem != null)
            {
                ArrtiDevice.IUOProg12VOutModeValues opt = (ArrtiDevice.IUOProg12VOutModeValues)Enum.Parse(typeof(ArrtiDevice.IUOProg12VOutModeValues), Prog12VOptions.SelectedItem.ToString());
                Arrti.SetValue(ArrtiDevice.ArrtiModules.InterfaceUserOptions, (int)ArrtiDevice.IUOKeys.SetProg12VOut, opt);

                switch (opt)
                {
                    // Choosing Pulsed fetches the stored pulse time into the box and shows its
                    // panel straight away, without waiting for the next Refresh.
                    case ArrtiDevice.IUOProg12VOutModeValues.Pulsed:
                        double pulseTime = (double)Arrti.GetValue(ArrtiDevice.ArrtiModules.InterfaceUserOptions, (int)ArrtiDevice.IUOKeys.GetSwcPulseTime);
                        this.PulseTimeTextBox.Text = pulseTime.ToString();
                        this.DP_SwcPulseTime.Visibility = Visibility.Visible;
                        break;
                    default:
                        this.DP_SwcPulseTime.Visibility = Visibility.Collapsed;
                        break;
                }
            }
        }

        private void PioneerPbOptions_DropDownClosed(object sender, EventArgs e)
        {
            LogFile.WriteToLog("PioneerPb changed");
            if (this.PioneerPbOptions.SelectedItem != null)
            {
                // Any selection other than the exact string "On" is sent as false.
                bool opt = this.PioneerPbOptions.SelectedItem.ToString() == "On" ? true : false;
                this.Arrti.SetValue(ArrtiDevice.ArrtiModules.InterfaceUserOptions, (int)ArrtiDevice.IUOKeys.SetPioneerPBMode, opt);
            }
        }

        private void ChimeVolumeOptions_DropDownClosed(object sender, EventArgs e)
        {
            LogFile.WriteToLog("Chime volume changed");
            if (this.ChimeVolumeOptions.SelectedItem != null)
            {
                ArrtiDevice.IUOChimeVolumeValues opt = (ArrtiDevice.IUOChimeVolumeValues)Enum.Parse(typeof(ArrtiDevice.IUOChimeVolumeValues), ChimeVolumeOptions.SelectedItem.ToString());
                Arrti.SetValue(ArrtiDevice.ArrtiModules.InterfaceUserOptions, (int)ArrtiDevice.IUOKeys.SetChimeVolume, opt);
            }
        }

        /// <summary>
        /// Only values from 0.1 to 25.5 inclusive are sent. For example, 30 is logged as invalid
        /// and not written.
        /// </summary>
        private void btnPulseTimeApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Text that does not parse, such as "1.2.3" or "-", throws here and is logged by
                // the catch, so nothing is written.
                double pulseTime = Convert.ToDouble(this.PulseTimeTextBox.Text);
                if (pulseTime >= 0.1 && pulseTime <= 25.5)
                {
                    Arrti.SetValue(ArrtiDevice.ArrtiModules.InterfaceUserOptions, (int)ArrtiDevice.IUOKeys.SetSwcPulseTime, pulseTime);
                    // Convert.ToByte rounds to the nearest whole number with ties to even, so 2.5
                    // prints 2 and 0.4 prints 0. The double itself is what was sent.
                    Console.WriteLine("Pulse value " + Convert.ToByte(pulseTime));
                }
                else
                {
                    LogFile.WriteToLog("Pulse time invalid: " + pulseTime);
                }
            }
            catch (Exception) { LogFile.WriteToLog("Pulse time invalid: " + this.PulseTimeTextBox.Text); }
        }

        private void PulseTimeTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops the typed characters before they reach the box.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private static bool IsTextAllowed(string text)
        {
            // Matches any character other than a digit, '.' or '-'. So "a" is rejected, but "-" or
            // a second "." is let through and can leave text that will not parse.
            Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        private void PulseTimeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the box's colour changes here; nothing is sent to the device until Apply.
            TextBox t = (TextBox)sender;
            double val = 0;

            // Empty text is treated as neutral, not as out of range.
            if (t.Text == "")
            {
                t.Background = Brushes.White;
                return;
            }

            try
            {
                // If parsing fails, val stays 0. That is below 0.1, so text like "-" or "1.2.3"
                // turns the box yellow.
                val = Convert.ToDouble(t.Text);
            }
            catch (Exception) { }

            // Same bounds as the Apply handler: "12.5" stays white, "26" and "0.05" turn yellow.
            if (val > 25.5 || val < 0.1)
            {
                t.Background = Brushes.Yellow;
            }
            else
            {
                t.Background = Brushes.White;
            }
        }

        private void ChkB_Fade_Click(object sender, RoutedEventArgs e)
        {
            CheckBox c = (CheckBox)sender;
            // IsChecked is a nullable bool and is passed to the device as is.
            this.Arrti.SetValue(ArrtiDevice.ArrtiModules.InterfaceUserOptions, (int)ArrtiDevice.IUOKeys.SetRealTimeFade, c.IsChecked);
        }

        private void ChkB_Hvac_Click(object sender, RoutedEventArgs e)
        {
            CheckBox c = (CheckBox)sender;
            // Sent on each click with the box's new state, independent of Refresh.
            this.Arrti.SetValue(ArrtiDevice.ArrtiModules.InterfaceUserOptions, (int)ArrtiDevice.IUOKeys.SetHvacControl, c.IsChecked);
        }
    }
}
