/*
 * Shows the vehicle settings of an Arrti device as a two-level menu, building every row in code
 * inside the SP_Main panel. The top menu is a list of groups read from the device's
 * VehicleSettings module; clicking one replaces it with that group's settings, each paired with a
 * control chosen by its setting type. Every control carries its setting key in Tag, and the click
 * handlers send that key with an action back through SetValue. TopMenuSelected and
 * SubMenuSelection record which screen was drawn last, so Refresh can redraw that same screen from
 * fresh device values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Arrti;


namespace GALTALIX.ConfigurePages
{
    /// <summary>
    /// Interaction logic for VehicleSettings.xaml
    /// </summary>
    public partial class VehicleSettings : UserControl
    {
        /// <summary>
        /// Device reference given to the constructor; every menu query and every setting change
        /// goes through it.
        /// </summary>
        Arrti.ArrtiDevice Arrti;
        /// <summary>
        /// Group key of the last submenu drawn, so Refresh can query the same group again.
        /// </summary>
        int SubMenuSelection;
        /// <summary>
        /// True while the top menu is the current screen; starts true so a Refresh before any click
        /// draws the top menu.
        /// </summary>
        bool TopMenuSelected = true;

        public VehicleSettings(Arrti.ArrtiDevice arrtiRef)
        {
            InitializeComponent();

            this.Arrti = arrtiRef;

            // A one-shot timer draws the top menu about one second after construction instead of
            // drawing it in the constructor; the tick handler stops the timer after its first
            // draw.
            DispatcherTimer StatusTimer = new DispatcherTimer();
            StatusTimer.Interval = TimeSpan.FromMilliseconds(1000);

            StatusTimer.Tick += ((s, ev) =>
            {
                DrawTopMenu();
                StatusTimer.Stop();
            });

            StatusTimer.Start();
        }

        /// <summary>
        /// Refreshes the screen based on the current state of the arrti device
        /// </summary>
        public void Refresh()
        {
            // Redraws whichever screen was last requested, so values changed by the handlers below
            // appear only when this is called.
            if (TopMenuSelected)
                DrawTopMenu();
            else
                DrawSubMenu(SubMenuSelection);        
        }

        #region TopMenu

        /// <summary>
        /// Draws the top menu with one button for each vehicle settings group.
        /// </summary>
        private void DrawTopMenu()
        {
            // Set before the query, so even when the device returns no menu, the next Refresh
            // tries the top menu again.
            TopMenuSelected = true;

            ArrtiDevice.VehicleSettingsTopMenuItem[] TopMenuItems;

            // GetValue returns an object that is cast to the array type; a null result is handled
            // below, but a non-null value of another type makes the cast throw.
            TopMenuItems = (ArrtiDevice.VehicleSettingsTopMenuItem[])this.Arrti.GetValue(ArrtiDevice.ArrtiModules.VehicleSettings, (int)ArrtiDevice.VehicleSettingKey.GetTopMenu);

            // With no menu the method returns before clearing SP_Main, so whatever was on screen
            // stays.
            if (TopMenuItems == null)
            {
                Console.WriteLine("No top menu");
                return;
            }

            //Remove the controls that exsist
            for (int i = SP_Main.Children.Count - 1; i >= 0; i--)
                SP_Main.Children.RemoveAt(i);

           //Create dynamic buttons
            foreach (ArrtiDevice.VehicleSettingsTopMenuItem topmenuitem in TopMenuItems)
            {
                // Each group becomes a full-width white button whose content docks the group name
                // on the left and a ">" arrow on the right.
                Button topMenuButton = new Button();
                DockPanel buttonDockControl = new DockPanel();
                TextBlock ItemNameTextBlock = new TextBlock();
                TextBlock ArrowTextBlock = new TextBlock();

                buttonDockControl.LastChildFill = false;

                topMenuButton.Background = Brushes.White;
                topMenuButton.Click += TopMenu_Click;
                topMenuButton.Height = 30;
                topMenuButton.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                // The group key travels in Tag; TopMenu_Click unboxes it as an int, so Key must be
                // an int for the cast to succeed.
                topMenuButton.Tag = topmenuitem.Key;
                topMenuButton.BorderBrush = Brushes.Transparent;
                // BorderThickness is a Thickness struct, so this is a copy; all four sides are
                // zeroed and the copy becomes the dock's margin, leaving the button's own border
                // unchanged.
                var tempMargin = topMenuButton.BorderThickness;
                tempMargin.Top = 0;
                tempMargin.Left = 0;
                tempMargin.Bottom = 0;
                tempMargin.Right = 0;
                buttonDockControl.Margin = tempMargin;

                ItemNameTextBlock.Text = topmenuitem.Name;
                ItemNameTextBlock.FontFamily = new FontFamily("Arial Black");
                ItemNameTextBlock.FontSize = 12;
                ItemNameTextBlock.Height = 21;
                ItemNameTextBlock.VerticalAlignment = VerticalAlignment.Center;
                // Leaves 40 units of the panel width for the arrow, which is 40 wide.
                ItemNameTextBlock.Width = SP_Main.Width - 40;

                DockPanel.SetDock(ItemNameTextBlock, Dock.Left);

                ArrowTextBlock.Text = ">";
                ArrowTextBlock.FontFamily = new FontFamily("Arial Black");
                ArrowTextBlock.FontSize = 20;
                ArrowTextBlock.Height = 30;
                ArrowTextBlock.Width = 40;

                DockPanel.SetDock(ArrowTextBlock, Dock.Right);

                buttonDockControl.Children.Add(ItemNameTextBlock);
                buttonDockControl.Children.Add(ArrowTextBlock);
                topMenuButton.Content = buttonDockControl;

                SP_Main.Children.Add(topMenuButton);
            }
        }

        /// <summary>
        /// Draws the submenu when the user has selected a menu option.
        /// </summary>
        private void TopMenu_Click(object sender, EventArgs e)
        {
            Button senderButton = (Button)sender;

            Console.WriteLine("Top menu: " + senderButton.Tag);

            // Draws the chosen group's submenu using the key stored in Tag by DrawTopMenu.
            DrawSubMenu((int)senderButton.Tag);
        }


        #endregion

        #region SubMenu

        private void DrawSubMenu(int key)
        {
            // Both fields are set before the query, so if the device returns nothing, the old
            // screen stays visible but Refresh will retry this submenu rather than the top menu.
            TopMenuSelected = false;
            SubMenuSelection = key;

            ArrtiDevice.VehicleSettingsSubMenuItem[] SubMenuItems;

            // The same module is queried as for the top menu, with GetSubMenu and the group key
            // instead of GetTopMenu.
            SubMenuItems = (ArrtiDevice.VehicleSettingsSubMenuItem[])this.Arrti.GetValue(ArrtiDevice.ArrtiModules.VehicleSettings, (int)ArrtiDevice.VehicleSettingKey.GetSubMenu, key);

            if (null == SubMenuItems)
            {
                return;
            }

            //Remove the controls that exsist
            for (int i = SP_Main.Children.Count - 1; i >= 0; i--)
                SP_Main.Children.RemoveAt(i);

            // Header row: a "<" button on the left that returns to the top menu, and a centred
            // label that fills the rest of the width.
            DockPanel BackButtonDock = new DockPanel();
            TextBlock MenuNameTextBlock = new TextBlock();
            Button BackButton = new Button();

            BackButtonDock.LastChildFill = false;

            BackButton.Content = "<";
            BackButton.Click += BackButton_Click;
            BackButton.FontFamily = new FontFamily("Arial Black");
            BackButton.FontSize = 12;
            BackButton.Height = 25;
            BackButton.Width = 40;

            DockPanel.SetDock(BackButton, Dock.Left);

            MenuNameTextBlock.Text = "  Main Menu";
            MenuNameTextBlock.FontFamily = new FontFamily("Arial Black");
            MenuNameTextBlock.FontSize = 12;
            MenuNameTextBlock.Height = 25;
            MenuNameTextBlock.Width = SP_Main.Width - 40;
            MenuNameTextBlock.TextAlignment = TextAlignment.Center;

            BackButtonDock.Children.Add(BackButton);
            BackButtonDock.Children.Add(MenuNameTextBlock);

            // Top margin 5 and bottom margin 22 separate the header from the first setting row.
            var tempMargin = BackButtonDock.Margin;
            tempMargin.Top = 5;
            tempMargin.Bottom = 22;
            BackButtonDock.Margin = tempMargin;

            SP_Main.Children.Add(BackButtonDock);

            // One row per setting: the name docked left and a type-specific control docked right.
            foreach (ArrtiDevice.VehicleSettingsSubMenuItem SubMenuItem in SubMenuItems)
            {
                DockPanel SubMenuItemPanel = new DockPanel();
                TextBlock SubMenuItemNameTextBlock = new TextBlock();

                SubMenuItemPanel.LastChildFill = false;

                SubMenuItemNameTextBlock.Text = SubMenuItem.Name;
                SubMenuItemNameTextBlock.FontFamily = new FontFamily("Arial Black");
                SubMenuItemNameTextBlock.FontSize = 12;
                SubMenuItemNameTextBlock.Height = 21;
                SubMenuItemNameTextBlock.VerticalAlignment = VerticalAlignment.Center;
                SubMenuItemNameTextBlock.Width = SP_Main.Width - 40;

                DockPanel.SetDock(SubMenuItemNameTextBlock, Dock.Left);

                // Placeholder used when Type matches none of the cases; the row then shows only
                // the name.
                UIElement TypeControl = new UIElement();

                switch (SubMenuItem.Type)
                {
                    case ArrtiDevice.VehicleSettingSettingType.IncrementDecrement:
                        // The Toggle and PopUp cases pass the numeric CurrentValue, while the
                        // others pass the display string CurrentValueStr; SetValue also passes the
                        // list of choices.
                        TypeControl = (CreateSubMenuIncremntDecrementControls(SubMenuItem.CurrentValueStr, SubMenuItem.Key));
                        break;

                    case ArrtiDevice.VehicleSettingSettingType.IncrementOnly:
                        TypeControl = (CreateSubMenuIncremntOnlyControls(SubMenuItem.CurrentValueStr, SubMenuItem.Key));
                        break;

                    case ArrtiDevice.VehicleSettingSettingType.Toggle:
                        TypeControl = (CreateSubMenuToggleControls(SubMenuItem.CurrentValue, SubMenuItem.Key));
                        break;

                    case ArrtiDevice.VehicleSettingSettingType.PopUp:
                        TypeControl = (CreateSubMenuPopupControls(SubMenuItem.Name, SubMenuItem.CurrentValueStr, SubMenuItem.CurrentValue, SubMenuItem.Key));
                        break;

                    case ArrtiDevice.VehicleSettingSettingType.SetValue:
                        TypeControl = (CreateSubMenuSetValueControls(SubMenuItem.CurrentValueStr, SubMenuItem.StrValues, SubMenuItem.Key));
                        break;                    
                }

                // With LastChildFill false, the control keeps its own width and sits at the right
                // edge rather than stretching.
                DockPanel.SetDock(TypeControl, Dock.Right);

                SubMenuItemPanel.Children.Add(SubMenuItemNameTextBlock);
                SubMenuItemPanel.Children.Add(TypeControl);

                var tempMargin2 = SubMenuItemPanel.Margin;
                tempMargin2.Bottom = 5;
                SubMenuItemPanel.Margin = tempMargin2;

                SP_Main.Children.Add(SubMenuItemPanel);
            }
        }

        /// <summary>
        /// Builds a 250-wide panel with "&lt;" on the left, the current value in the middle and
        /// "&gt;" on the right. Both buttons carry the setting key in Tag so the shared handlers
        /// know which setting to change.
        /// </summary>
        private UIElement CreateSubMenuIncremntDecrementControls(string currentVal, int key)
        {
            DockPanel Increment_Decrement_Panel = new DockPanel();
            TextBlock Increment_Decrement_Current_Value_Control = new TextBlock();
            Button Increment_Control = new Button();
            Button Decrement_Control = new Button();

            Increment_Decrement_Panel.Width = 250;
            Increment_Decrement_Panel.LastChildFill = false;

            Decrement_Control.Content = "<";
            Decrement_Control.Click += DecrementButton_Click;
            Decrement_Control.FontFamily = new FontFamily("Arial Black");
            Decrement_Control.FontSize = 12;
            Decrement_Control.Height = 17;
            Decrement_Control.Width = 30;

            DockPanel.SetDock(Decrement_Control, Dock.Left);
            Decrement_Control.Tag = key;

            Increment_Control.Content = ">";
            Increment_Control.Click += IncrementButton_Click;
            Increment_Control.FontFamily = new FontFamily("Arial Black");
            Increment_Control.FontSize = 12;
            Increment_Control.Height = 17;
            Increment_Control.Width = 30;

            DockPanel.SetDock(Increment_Control, Dock.Right);
            Increment_Control.Tag = key;

            Increment_Decrement_Current_Value_Control.Text = currentVal;
            Increment_Decrement_Current_Value_Control.FontFamily = new FontFamily("Arial Black");
            Increment_Decrement_Current_Value_Control.FontSize = 12;
            Increment_Decrement_Current_Value_Control.Height = 17;
            // The value text takes the width left between the buttons: 250 - 30 - 30 = 190.
            Increment_Decrement_Current_Value_Control.Width = Increment_Decrement_Panel.Width - Decrement_Control.Width - Increment_Control.Width;

            Increment_Decrement_Current_Value_Control.TextAlignment = TextAlignment.Center;

            // DockPanel lays children out in the order they are added, so the decrement button is
            // added first to claim the left edge before the value text.
            Increment_Decrement_Panel.Children.Add(Decrement_Control);
            Increment_Decrement_Panel.Children.Add(Increment_Decrement_Current_Value_Control);
            Increment_Decrement_Panel.Children.Add(Increment_Control);

            return Increment_Decrement_Panel;
        }

        /// <summary>
        /// A checkbox whose click sends a Toggle action; it starts checked for any positive value,
        /// so currentVal 2 shows as checked.
        /// </summary>
        private UIElement CreateSubMenuToggleControls(int currentVal, int key)
        {
            CheckBox Toggle_Only_Box = new CheckBox()
            {
                Width = 50
            };

            Toggle_Only_Box.Click += ToggleButton_Click;
            Toggle_Only_Box.IsChecked = currentVal > 0;
            Toggle_Only_Box.LayoutTransform = new ScaleTransform(1.1, 1.1);

            Toggle_Only_Box.Tag = key;

            return Toggle_Only_Box;
        }

        /// <summary>
        /// Builds the same parts as the increment/decrement panel, but only the value text and the
        /// "&gt;" button are placed in the panel, so the row offers stepping up only.
        /// </summary>
        private UIElement CreateSubMenuIncremntOnlyControls(string currentVal, int key)
        {
            DockPanel Increment_Decrement_Panel = new DockPanel();
            TextBlock Increment_Decrement_Current_Value_Control = new TextBlock();
            Button Increment_Control = new Button();
            Button Decrement_Control = new Button();

            Increment_Decrement_Panel.Width = 250;
            Increment_Decrement_Panel.LastChildFill = false;

            Decrement_Control.Content = "<";
            Decrement_Control.Click += DecrementButton_Click;
            Decrement_Control.FontFamily = new FontFamily("Arial Black");
            Decrement_Control.FontSize = 12;
            Decrement_Control.Height = 17;
            Decrement_Control.Width = 30;

            Decrement_Control.Tag = key;

            DockPanel.SetDock(Decrement_Control, Dock.Left);

            Increment_Control.Content = ">";
            Increment_Control.Click += IncrementButton_Click;
            Increment_Control.FontFamily = new FontFamily("Arial Black");
            Increment_Control.FontSize = 12;
            Increment_Control.Height = 17;
            Increment_Control.Width = 30;

            DockPanel.SetDock(Increment_Control, Dock.Right);
            Increment_Control.Tag = key;

            Increment_Decrement_Current_Value_Control.Text = currentVal;
            Increment_Decrement_Current_Value_Control.FontFamily = new FontFamily("Arial Black");
            Increment_Decrement_Current_Value_Control.FontSize = 12;
            Increment_Decrement_Current_Value_Control.Height = 17;
            Increment_Decrement_Current_Value_Control.Width = Increment_Decrement_Panel.Width - Decrement_Control.Width - Increment_Control.Width;
            Increment_Decrement_Current_Value_Control.TextAlignment = TextAlignment.Center;

            // The value text has no dock set, so it takes DockPanel's default left dock, with the
            // increment button docked right.
            Increment_Decrement_Panel.Children.Add(Increment_Decrement_Current_Value_Control);
            Increment_Decrement_Panel.Children.Add(Increment_Control);

            return Increment_Decrement_Panel;
        }

        /// <summary>
        /// Like the toggle control, but checked only when currentVal is exactly 1, so currentVal 2
        /// shows as unchecked here. A non-empty value string is also shown in a message box.
        /// </summary>
        private UIElement CreateSubMenuPopupControls(string name, string currentValString, int currentVal, int key)
        {
            CheckBox SubMenu_Popup_Toggle = new CheckBox()
            {
                Width = 50
            };

            SubMenu_Popup_Toggle.Click += ToggleButton_Click;
            SubMenu_Popup_Toggle.IsChecked = currentVal == 1 ? true : false;
            SubMenu_Popup_Toggle.LayoutTransform = new ScaleTransform(1.1, 1.1);

            SubMenu_Popup_Toggle.Tag = key;

            // MessageBox.Show is modal, so drawing the submenu pauses until the box is dismissed;
            // this happens on every draw of the submenu, including each Refresh, while the string
            // is non-empty.
            if (currentValString != "")
                MessageBox.Show(currentValString, name, MessageBoxButton.OK, MessageBoxImage.Hand);

            return SubMenu_Popup_Toggle;
        }

        /// <summary>
        /// A drop-down of the setting's allowed values, wrapped in a 250-wide panel so it lines up
        /// with the other row controls.
        /// </summary>
        private UIElement CreateSubMenuSetValueControls(string currentVal, string[] valueList, int key)
        {
            DockPanel ValueListPanel = new DockPanel();
            ComboBox Value_Combo_Box = new ComboBox();

            ValueListPanel.Width = 250;
            ValueListPanel.LastChildFill = false;

            foreach (string s in valueList)
                Value_Combo_Box.Items.Add(s);

            // The current string must equal one of the list entries for an item to appear
            // selected.
            Value_Combo_Box.SelectedItem = currentVal;

            Value_Combo_Box.Tag = key;
            // The change is sent when the drop-down closes, not on each selection change.
            Value_Combo_Box.DropDownClosed += ComboBox_DropDownClosed;

            ValueListPanel.Children.Add(Value_Combo_Box);

            return ValueListPanel;
        }


        #endregion

        #region ButtonMethods

        private void BackButton_Click(object sender, EventArgs e)
        {
            // Goes back by redrawing the top menu, which also sets TopMenuSelected so Refresh
            // stays on the top menu.
            DrawTopMenu();
        }

        /// <summary>
        /// Sends a Decrement action for the setting key in the button's Tag; setValue is fixed at 0
        /// because the action alone describes the change. This handler does not redraw, so the
        /// shown value stays the same until the next Refresh.
        /// </summary>
        private void DecrementButton_Click(object sender, EventArgs e)
        {
            Button senderButton = (Button)sender;

            ArrtiDevice.VehicleSettingsSetItem SetItem;

            SetItem.Key = (int)senderButton.Tag;
            SetItem.action = ArrtiDevice.VehicleSettingActionType.Decrement;
            SetItem.setValue = 0;

            this.Arrti.SetValue(ArrtiDevice.ArrtiModules.VehicleSettings, (int)ArrtiDevice.VehicleSettingKey.SetSetting, SetItem);
        }

        /// <summary>
        /// Same as the decrement handler but with an Increment action; it also leaves the display
        /// unchanged until a Refresh.
        /// </summary>
        private void IncrementButton_Click(object sender, EventArgs e)
        {
            Button senderButton = (Button)sender;

            ArrtiDevice.VehicleSettingsSetItem SetItem;

            SetItem.Key = (int)senderButton.Tag;
            SetItem.action = ArrtiDevice.VehicleSettingActionType.Increment;
            SetItem.setValue = 0;

            this.Arrti.SetValue(ArrtiDevice.ArrtiModules.VehicleSettings, (int)ArrtiDevice.VehicleSettingKey.SetSetting, SetItem);
        }

        /// <summary>
        /// Used by both the toggle and popup checkboxes; it sends a Toggle action instead of the
        /// checkbox's new state, so the device decides the result.
        /// </summary>
        private void ToggleButton_Click(object sender, EventArgs e)
        {
            CheckBox senderButton = (CheckBox)sender;

            ArrtiDevice.VehicleSettingsSetItem SetItem;

            SetItem.Key = (int)senderButton.Tag;
            SetItem.action = ArrtiDevice.VehicleSettingActionType.Toggle;
            SetItem.setValue = 0;

            this.Arrti.SetValue(ArrtiDevice.ArrtiModules.VehicleSettings, (int)ArrtiDevice.VehicleSettingKey.SetSetting, SetItem);
        }

        /// <summary>
        /// Sends the chosen entry's position in the list, not its text: with entries "Off", "Low",
        /// "High", picking "Low" sends setValue 1, so the list order must match what the device
        /// expects.
        /// </summary>
        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox senderButton = (ComboBox)sender;

            ArrtiDevice.VehicleSettingsSetItem SetItem;

            SetItem.Key = (int)senderButton.Tag;

            // When the drop-down closes with nothing selected, no change is sent.
            if (senderButton.SelectedIndex < 0)
                return;

            SetItem.setValue = senderButton.SelectedIndex;

            SetItem.action = ArrtiDevice.VehicleSettingActionType.SetValue;

            this.Arrti.SetValue(ArrtiDevice.ArrtiModules.VehicleSettings, (int)ArrtiDevice.VehicleSettingKey.SetSetting, SetItem);
        }

        #endregion
    }
}
