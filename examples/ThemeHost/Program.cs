using System;
using System.Windows;

namespace ThemeHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            // The host hands over its data before it creates any element.
            HostData.Fill();
            new Application().Run(new MainWindow());
        }
    }
}
