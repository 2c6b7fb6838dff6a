namespace GALTALIX.Pages
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for Support.xaml
    /// </summary>
    public partial class Support : UserControl
    {
        public Support()
        {
            this.InitializeComponent();
        }

        // ***************************************************
        // Side Button Clicked
        // ***************************************************
        public string[] GetSideButtons()
        {
            return new string[]
            {
                "Support"
            };
        }
    }
}
