/*
 * Exposes the panel named view from XAML as Elements, whose children the host drives.
 */
using System.Windows.Controls;

namespace ThemeHost
{
    public partial class GamesView : UserControl
    {
        public GamesView()
        {
            InitializeComponent();
        }

        public Panel Elements => view;
    }
}
