namespace GALTALIX.Pages
{
    using System.Windows;

    class Configure
    {
        public UIElement Content;

        private ConfigurePages.GGP_Page GGPPage;

        private GGP.GGPDevice GGPDev;


        public Configure(GGP.GGPDevice ggpRef)
        {
            this.GGPDev = ggpRef;
            this.GGPPage = new ConfigurePages.GGP_Page(this.GGPDev);
            // A blank page is shown until a group button picks a settings page.
            this.Content = new ConfigurePages.BlankPage();

            this.Refresh();
        }

        public void Refresh()
        {
            this.GGPPage.Refresh();
        }

        // ***************************************************
        // Side Button Clicked
        // ***************************************************
        public string[] GetSideButtons()
        {
            System.Collections.Generic.List<GGP.GGPDevice.GGP_Available_Groups> avGroup;
            System.Collections.Generic.List<string> tmpList = new System.Collections.Generic.List<string>();

            avGroup = this.GGPDev.GetAvailableGroups();
            foreach (GGP.GGPDevice.GGP_Available_Groups grp in avGroup)
            {
                tmpList.Add(grp.name);
            }
            // A placeholder name keeps the side bar from being empty. Clicking it matches no
            // group, so nothing happens.
            if (tmpList.Count == 0) { tmpList.Add("Not Available"); }

            return tmpList.ToArray();
        }

        public void SideButtonClick(string btnName)
        {
            System.Collections.Generic.List<GGP.GGPDevice.GGP_Available_Groups> avGroup;
            bool found = false;
            int i;
            System.Console.WriteLine("Configure: Button " + btnName + " clicked");

            avGroup = this.GGPDev.GetAvailableGroups();
            // Buttons are matched by display name, so two groups with the same name always open
            // the first one.
            for (i = 0; i < avGroup.Count; i++)
            {
                if (btnName == avGroup[i].name)
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                this.GGPPage.SetupPage(avGroup[i].key);
                this.Content = this.GGPPage;

            }
        }
    }
}
