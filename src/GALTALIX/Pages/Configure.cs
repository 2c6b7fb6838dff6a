/*
 * Chooses the configuration page shown in Content, driven by the names of the side buttons.
 * GetSideButtons lists the GGP device's group names first, then the Arrti modules that have a
 * page. SideButtonClick matches the clicked name in the same order. A GGP group is shown on the
 * one shared GGP_Page, which is rebuilt for that group. Each of the two Arrti pages is created on
 * its first click and then kept.
 */
namespace GALTALIX.Pages
{
    using System.Windows;

    class Configure
    {
        /// <summary>
        /// Page to display. It starts as a blank page and is replaced only when SideButtonClick
        /// recognises a name.
        /// </summary>
        public UIElement Content;

        /// <summary>
        /// One instance serves every GGP group; SetupPage rebuilds it for the group that was
        /// clicked.
        /// </summary>
        private ConfigurePages.GGP_Page GGPPage;

        private GGP.GGPDevice GGPDev;

        private Arrti.ArrtiDevice ArrtiDev;

        // The Arrti pages are created on first use: InterfaceUserOptions reads the module's
        // values as it is built, and they exist only once the module reports it.
        private ConfigurePages.InterfaceUserOptions IUOPage;

        private ConfigurePages.VehicleSettings VSPage;


        public Configure(GGP.GGPDevice ggpRef, Arrti.ArrtiDevice arrtiRef)
        {
            this.GGPDev = ggpRef;
            this.ArrtiDev = arrtiRef;
            this.GGPPage = new ConfigurePages.GGP_Page(this.GGPDev);
            this.Content = new ConfigurePages.BlankPage();

            this.Refresh();
        }

        public void Refresh()
        {
            this.GGPPage.Refresh();
            // Only Arrti pages that have already been created are refreshed.
            if (this.IUOPage != null) { this.IUOPage.Refresh(); }
            if (this.VSPage != null) { this.VSPage.Refresh(); }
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
            // Arrti modules follow, those that have a page. The list is null while not connected.
            Arrti.ArrtiDevice.ArrtiModules[] arrtiModules = this.ArrtiDev.GetAvailableConfigs();
            if (arrtiModules != null)
            {
                foreach (Arrti.ArrtiDevice.ArrtiModules mod in arrtiModules)
                {
                    // Only these two modules get a side button, because they are the only ones
                    // SideButtonClick can open.
                    if (mod == Arrti.ArrtiDevice.ArrtiModules.InterfaceUserOptions || mod == Arrti.ArrtiDevice.ArrtiModules.VehicleSettings)
                    {
                        // The module dictionary's indexer throws if a module has no entry.
                        tmpList.Add(this.ArrtiDev.ArrtiModulesDict[mod]);
                    }
                }
            }
            // The placeholder matches no page in SideButtonClick unless a group has that name, so
            // clicking it leaves Content unchanged.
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
            // The first group with a matching name wins, and GGP names are checked before the
            // Arrti names.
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
                // i still indexes the matching group, because the loop broke out as soon as a name
                // matched.
                this.GGPPage.SetupPage(avGroup[i].key);
                this.Content = this.GGPPage;

            }
            else if (btnName == this.ArrtiDev.ArrtiModulesDict[Arrti.ArrtiDevice.ArrtiModules.InterfaceUserOptions])
            {
                // Later clicks show the same instance, which Refresh keeps up to date.
                if (this.IUOPage == null) { this.IUOPage = new ConfigurePages.InterfaceUserOptions(this.ArrtiDev); }
                this.Content = this.IUOPage;
            }
            else if (btnName == this.ArrtiDev.ArrtiModulesDict[Arrti.ArrtiDevice.ArrtiModules.VehicleSettings])
            {
                if (this.VSPage == null) { this.VSPage = new ConfigurePages.VehicleSettings(this.ArrtiDev); }
                this.Content = this.VSPage;
            }
        }
    }
}
