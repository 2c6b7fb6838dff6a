/*
 * Builds the editing grid for one settings group of the GGP device and sends the user's choices
 * back to it. SetupPage asks the device for the group's settings and creates one labelled panel
 * per setting: a drop-down, a row of radio buttons, or a text box. Each drop-down and radio button
 * stores its group and setting keys in its Name, and a radio button also stores its value key. The
 * change handlers split that Name, look the setting up again in the device and call SetSetting.
 * CurrentKey remembers the group last built, so Refresh can rebuild the same group.
 */
namespace GALTALIX.ConfigurePages
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for GGP_Page.xaml
    /// </summary>
    public partial class GGP_Page : UserControl
    {
        /// <summary>
        /// Device given to the constructor; it supplies the settings for each build and receives
        /// every change.
        /// </summary>
        private GGP.GGPDevice GGPDev;
        /// <summary>
        /// Group last passed to SetupPage; it stays 0 until the first SetupPage, so a Refresh
        /// before that builds group 0.
        /// </summary>
        private int CurrentKey = 0;

        public GGP_Page(GGP.GGPDevice ggpRef)
        {
            this.InitializeComponent();

            this.GGPDev = ggpRef;
        }

        public void Refresh()
        {
            // Refresh throws the existing controls away and rebuilds them, so current values are
            // read from the device again.
            SetupPage(this.CurrentKey);
        }

        public void SetupPage(int key)
        {
            System.Collections.Generic.List<GGP.GGPDevice.GGP_Setting> tmpSetting;
            

            tmpSetting = this.GGPDev.GetSettings(key);
            this.CurrentKey = key;
            this.mainGrid.Rows = 4;
            // The grid is fixed at 4 rows and gets Count/4+1 columns: 9 settings give 3 columns
            // (12 cells), 8 settings also give 3, and an empty group gives 1.
            this.mainGrid.Columns = (tmpSetting.Count / 4) + 1;
            // Clearing first is needed because each build adds new children; without it the
            // previous group's panels would stay in the grid.
            this.mainGrid.Children.Clear();
            // Each panel gets an equal share of the grid's Width: a grid 900 wide with 3 columns
            // gives panels 300 wide.
            double iWidth = (this.mainGrid.Width / this.mainGrid.Columns);
            foreach (GGP.GGPDevice.GGP_Setting setting in tmpSetting)
            {
                if (setting.type == GGP.GGPDevice.Setting_Type.DropDown)
                {
                    System.Windows.Controls.StackPanel tmpSP = new System.Windows.Controls.StackPanel();
                    System.Windows.Controls.Label tmpLbl = new System.Windows.Controls.Label();
                    ComboBox tmpCB = new ComboBox();
                    tmpSP.Width = 200;
                    tmpSP.HorizontalAlignment = HorizontalAlignment.Left;
                    tmpLbl.Content = setting.name;
                    int maxSize = 0;
                    
                    foreach (GGP.GGPDevice.GGP_Setting_Value value in setting.values)
                    {
                        if (value.name.Length > maxSize) { maxSize = value.name.Length; }
                        tmpCB.Items.Add(value.name);
                        // The selection goes to the first item with this name, so if two values
                        // share a name the earlier one is selected.
                        if (value.key == setting.currentValue)
                        {
                            tmpCB.SelectedIndex = tmpCB.Items.IndexOf(value.name);
                        }
                    }
                    tmpSP.Width = maxSize * 5;
                    tmpSP.Width = iWidth;
                    // The Name has the form KEY_<group>_<setting>, for example KEY_2_5, which
                    // splits into exactly the 3 parts that cb1_DropDownClosed requires.
                    tmpCB.Name = "KEY_" + key.ToString() + "_" + System.Convert.ToString(setting.key);
                    
                    // DropDownClosed fires each time the list closes, even when the selection did
                    // not change, so the current value can be sent again.
                    tmpCB.DropDownClosed += cb1_DropDownClosed;
                    tmpSP.Children.Add(tmpLbl);
                    tmpSP.Children.Add(tmpCB);
                    this.mainGrid.Children.Add(tmpSP);
                }
                else if (setting.type == GGP.GGPDevice.Setting_Type.RadioButtons)
                {
                    System.Windows.Controls.StackPanel tmpSP = new System.Windows.Controls.StackPanel();
                    System.Windows.Controls.Label tmpLbl = new System.Windows.Controls.Label();
                    System.Windows.Controls.StackPanel tmpRBSP = new System.Windows.Controls.StackPanel();
                    tmpRBSP.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    tmpSP.Width = 200;
                    tmpSP.HorizontalAlignment = HorizontalAlignment.Left;
                    tmpLbl.Content = setting.name;
                    int maxSize = 0;
                    
                    foreach (GGP.GGPDevice.GGP_Setting_Value value in setting.values)
                    {
                        if (value.name.Length > maxSize) { maxSize = value.name.Length; }
                        System.Windows.Controls.RadioButton tmpRB = new System.Windows.Controls.RadioButton();
                        // The Name has the form KEY_<group>_<setting>_<value>, for example
                        // KEY_2_5_1, which splits into the 4 parts that rb_Checked requires.
                        tmpRB.Name = "KEY_" + key.ToString() + "_" + System.Convert.ToString(setting.key) + "_" + value.key;
                        // Radio buttons with the same GroupName exclude each other, so two
                        // settings with the same name would share one group.
                        tmpRB.GroupName = setting.name;
                        tmpRB.Content = value.name;
                        tmpRB.Margin = new Thickness(5, 0, 15, 0);
                        if (value.key == setting.currentValue)
                        {
                            // IsChecked is set before the Checked handler is attached, so showing
                            // the current value does not send it back to the device.
                            tmpRB.IsChecked = true;
                        }
                        tmpRB.Checked += rb_Checked;
                        tmpRBSP.Children.Add(tmpRB);
                    }
                    tmpSP.Width = maxSize * 5;
                    tmpSP.Width = iWidth;
                    tmpSP.Children.Add(tmpLbl);
                    tmpSP.Children.Add(tmpRBSP);
                    this.mainGrid.Children.Add(tmpSP);
                }
                else if (setting.type == GGP.GGPDevice.Setting_Type.Value)
                {
                    System.Windows.Controls.StackPanel tmpSP = new System.Windows.Controls.StackPanel();
                    System.Windows.Controls.Label tmpLbl = new System.Windows.Controls.Label();
                    System.Windows.Controls.TextBox tmpTextBox = new System.Windows.Controls.TextBox();
                    tmpSP.Width = 200;
                    tmpSP.HorizontalAlignment = HorizontalAlignment.Left;
                    tmpLbl.Content = setting.name;
                    int maxSize = 0;
                    
                    // The current value is shown as plain decimal text.
                    tmpTextBox.Text = System.Convert.ToString(setting.currentValue);
                    tmpSP.Width = maxSize * 7;
                    tmpSP.Width = iWidth;
                    tmpSP.Children.Add(tmpLbl);
                    tmpSP.Children.Add(tmpTextBox);
                    this.mainGrid.Children.Add(tmpSP);
                }
            }
        }

        /// <summary>
        /// Runs when a radio button becomes checked and sends that button's value for its setting
        /// to the device.
        /// </summary>
        private void rb_Checked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.RadioButton tmpRB = (System.Windows.Controls.RadioButton)sender;
            string[] sNames;

            sNames = tmpRB.Name.Split('_');
            // Any Name that does not split into exactly 4 parts is ignored.
            if (sNames.Length != 4) { return; }
            // Convert.ToInt16 throws for text that is not a number from -32768 to 32767, so larger
            // keys cannot be parsed back here.
            int iGroupKey = System.Convert.ToInt16(sNames[1]);
            int iSettingKey = System.Convert.ToInt16(sNames[2]);
            int iValKey = System.Convert.ToInt16(sNames[3]);
            System.Console.WriteLine("Changing setting [" + iGroupKey + "|" + iSettingKey + "|" + iValKey + "]");
            System.Collections.Generic.List<GGP.GGPDevice.GGP_Setting> tmpSetting;
            // The setting is looked up in a fresh list from the device, not in the controls that
            // were built.
            tmpSetting = this.GGPDev.GetSettings(iGroupKey);
            int i;
            for (i = 0; i < tmpSetting.Count; i++)
            {
                if (tmpSetting[i].key == iSettingKey) { break; }
            }
            // i equals Count only when no setting has this key; the change is then dropped.
            if (i == tmpSetting.Count) { return; }
            int valueKey = 0;
            bool found = false;
            // The value key is sent only if the setting still lists it, so a value that has since
            // been removed is never sent.
            foreach (GGP.GGPDevice.GGP_Setting_Value value in tmpSetting[i].values)
            {
                if (value.key == iValKey)
                {
                    valueKey = value.key;
                    found = true;
                }
            }
            if (found)
            {
                this.GGPDev.SetSetting(iGroupKey, iSettingKey, valueKey);
            }
        }

        /// <summary>
        /// Runs when a drop-down list closes and sends the value whose name is selected.
        /// </summary>
        private void cb1_DropDownClosed(object sender, System.EventArgs e)
        {
            System.Windows.Controls.ComboBox cb = (System.Windows.Controls.ComboBox)sender;
            string[] sNames;

            sNames = cb.Name.Split('_');
            // Any Name that does not split into exactly 3 parts is ignored.
            if (sNames.Length != 3) { return; }
            int iGroupKey = System.Convert.ToInt16(sNames[1]);
            int iSettingKey = System.Convert.ToInt16(sNames[2]);
            System.Console.WriteLine("Changing setting ["+iGroupKey + "|" + iSettingKey+"]");
            System.Collections.Generic.List<GGP.GGPDevice.GGP_Setting> tmpSetting;
            tmpSetting = this.GGPDev.GetSettings(iGroupKey);
            int i;
            for (i = 0; i < tmpSetting.Count; i++)
            {
                if (tmpSetting[i].key == iSettingKey) { break; }
            }
            if (i == tmpSetting.Count) { return; }
            int valueKey = 0;
            bool found = false;
            foreach (GGP.GGPDevice.GGP_Setting_Value value in tmpSetting[i].values)
            {
                // Values are matched by display name; with nothing selected no name matches, so
                // nothing is sent.
                if (value.name == cb.SelectedItem)
                {
                    valueKey = value.key;
                    found = true;
                }
            }
            if (found)
            {
                // When several values match, the key of the last one is sent.
                this.GGPDev.SetSetting(iGroupKey, iSettingKey, valueKey);
            }
        }
    }
}
