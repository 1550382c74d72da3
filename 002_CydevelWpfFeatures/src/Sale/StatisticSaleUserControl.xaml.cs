/*
 * Shows one sale in a statistics list. Its StatisticSaleListElementViewModel data context decides
 * on load whether the alert icon is visible, and SaleButton clicks are routed to its
 * ClickedCommand. The click handler is attached on Loaded and detached on Unloaded, so it is wired
 * only while the control is in the tree. TenantContext is a dependency property holding an
 * AccountContext.
 */
#region

using System.ComponentModel;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Sale.ViewModels.Item;
using Cydevel.Wpf.Properties;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

#endregion

namespace Cydevel.Wpf.Features.Sale
{
    /// <summary>
    ///     Логика взаимодействия для StatisticSaleUserControl.xaml
    /// </summary>
    public partial class StatisticSaleUserControl : INotifyPropertyChanged
    {
        public static readonly DependencyProperty TenantContextProperty = DependencyProperty.Register("TenantContext", typeof(AccountContext), typeof(StatisticSaleUserControl), new PropertyMetadata(null, TenantPropertyChangedCallback));

        public StatisticSaleUserControl()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

        }

        public AccountContext TenantContext
        {
            get
            {
                return (AccountContext)GetValue(TenantContextProperty);
            }
            set
            {
                SetValue(TenantContextProperty, value);
            }
        }

        /// <summary>
        /// Assigning NewValue back repeats the current value, so the property system does not call
        /// this callback again.
        /// </summary>
        private static void TenantPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ((StatisticSaleUserControl)dependencyObject).TenantContext = (AccountContext)dependencyPropertyChangedEventArgs.NewValue;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // The icon is set once per Loaded from IsWarningImageVisible; later changes of that
            // flag are not reflected until the next load.
            AlertIcon.Visibility = ((StatisticSaleListElementViewModel)this.DataContext).IsWarningImageVisible ? Visibility.Visible : Visibility.Collapsed;
            // Pairs with the removal in OnUnloaded, so a control that is unloaded and loaded again
            // still has exactly one click handler.
            SaleButton.Click += SaleButtonOnClick;
        }

        private void SaleButtonOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            // Any exception from the cast or from ClickedCommand is caught and dropped, so a
            // failed click simply does nothing.
            try
            {
                ((StatisticSaleListElementViewModel)this.DataContext).ClickedCommand();
            }
            catch
            {
            }
            
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SaleButton.Click -= SaleButtonOnClick;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnSaleMouseDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
