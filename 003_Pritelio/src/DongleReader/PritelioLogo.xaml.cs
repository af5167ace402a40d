using System.Windows.Controls;


namespace DongleReader
{
    /// <summary>
    /// Логика взаимодействия для PritelioLogo.xaml
    /// </summary>
    public partial class PritelioLogo : UserControl
    {
        public PritelioLogo()
        {
            // Loads the XAML; logoViewBox stays null until this call.
            InitializeComponent();
        }
    }
}
