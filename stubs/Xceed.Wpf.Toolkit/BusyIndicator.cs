// Remplaçant du contrôle BusyIndicator du paquet Extended.Wpf.Toolkit, qu'aucun registre ne sert ici :
// seuls IsBusy et BusyContent, utilisés par MainWindow, sont écrits.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Voile posé sur la fenêtre qui affiche BusyContent tant que IsBusy est vrai, et caché sinon.
    /// </summary>
    public class BusyIndicator : Border
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyIndicator),
            new PropertyMetadata(false, (d, e) => ((BusyIndicator)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public static readonly DependencyProperty BusyContentProperty = DependencyProperty.Register("BusyContent", typeof(object), typeof(BusyIndicator),
            new PropertyMetadata(null, (d, e) => ((BusyIndicator)d).Presenter.Content = e.NewValue));

        private readonly ContentPresenter Presenter = new ContentPresenter { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

        public BusyIndicator()
        {
            Background = new SolidColorBrush(Color.FromArgb(0xC0, 0xFF, 0xFF, 0xFF));
            Child = Presenter;
            Visibility = Visibility.Collapsed;
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public object BusyContent
        {
            get { return GetValue(BusyContentProperty); }
            set { SetValue(BusyContentProperty, value); }
        }
    }
}
