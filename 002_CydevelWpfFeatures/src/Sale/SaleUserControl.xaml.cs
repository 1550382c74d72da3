/*
 * Code-behind for a sale list entry. It exposes a TenantContext dependency property for binding.
 * Each time the control loads, it sets the alert icon's visibility from the view model's warning
 * flag. Mouse-downs and button clicks call ClickedCommand on the DataContext, which is cast to
 * SaleListElementViewModel, and any exception from them is ignored.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Sale.ViewModels.Item;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Properties;

namespace Cydevel.Wpf.Features.Sale
{
    /// <summary>
    /// Interaction logic for SaleUserControl.xaml
    /// </summary>
    public partial class SaleUserControl
        : UserControl, INotifyPropertyChanged
    {
        public AccountContext TenantContext
        {
            get => (AccountContext)GetValue(TenantContextProperty);
            set => SetValue(TenantContextProperty, value);
        }

        /// <summary>
        /// The <see cref="DependencyProperty" />'s one.
        /// </summary>
        public static readonly DependencyProperty TenantContextProperty = DependencyProperty.Register(
            "TenantContext",
            typeof(AccountContext),
            typeof(SaleUserControl),
            new PropertyMetadata(null, TenantPropertyChangedCallback));

        /// <summary>
        /// WPF calls this after TenantContext has changed; it writes NewValue back through the CLR
        /// setter, leaving the property holding that value.
        /// </summary>
        private static void TenantPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var instance = (SaleUserControl)dependencyObject;
            instance.TenantContext = (AccountContext)dependencyPropertyChangedEventArgs.NewValue;
        }
        
        public SaleUserControl()
        {
            InitializeComponent();

            // Loaded can fire again if the control leaves and re-enters the visual tree, so the
            // alert icon is recomputed on each load.
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // The flag is read only here, at load time; this code does not update the icon if
            // IsWarningImageVisible changes later. Unlike the click handlers, a null or mismatched
            // DataContext throws here.
            this.AlertIcon.Visibility = ((SaleListElementViewModel)this.DataContext).IsWarningImageVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            
        }
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        private void OnSaleMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A null or non-SaleListElementViewModel DataContext, or a failing ClickedCommand,
            // throws inside the try and is silently discarded.
            try
            {
                ((SaleListElementViewModel)DataContext).ClickedCommand();
            }
            catch
            { }
        }

        private void SaleButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Same cast-and-call as OnSaleMouseDown, so the button and the surrounding area
            // trigger the same command.
            try
            {
                ((SaleListElementViewModel)DataContext).ClickedCommand();
            }
            catch
            { }
        }
    }
}
