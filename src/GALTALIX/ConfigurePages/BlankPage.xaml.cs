namespace GALTALIX.ConfigurePages
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for BlankPage.xaml
    /// </summary>
    public partial class BlankPage : UserControl
    {
        public BlankPage()
        {
            this.InitializeComponent();
        }
    }
}
