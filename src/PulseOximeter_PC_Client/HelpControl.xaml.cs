/*
 * Shows a help page whose FAQ sections expand and collapse with checkable controls, and whose
 * vertical scroll bar is switched on or off by a repeating timer. The constructor hides the scroll
 * bar, reserves 25 units of right padding, then starts a 50 ms timer. Each tick moves onto the UI
 * thread and compares the main window's tab control height with the height of the content stack.
 * The scroll bar appears only when the content is taller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Timers;

namespace PulseOximeter_PC_Client
{
    /// <summary>
    /// Interaction logic for HelpControl.xaml
    /// </summary>
    public partial class HelpControl : UserControl
    {
        /// <summary>
        /// Static, so it is shared across instances and holds whichever timer was created last;
        /// SetTimer(false) stops and disposes that one.
        /// </summary>
        private static System.Timers.Timer scrollview_timer;


        public HelpControl()
        {
            InitializeComponent();

            scrl_vwr.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            scrl_vwr.Padding = new Thickness(0, 0, 25, 0);

            SetTimer(true);
        }
        public void SetTimer(bool enabled)
        {
            if (enabled) // запуск таймера
            {
                // AutoReset true makes it fire every 50 ms until disabled, not just once.
                scrollview_timer = new System.Timers.Timer(50);
                scrollview_timer.Elapsed += scroll_OnTimedEvent;
                scrollview_timer.AutoReset = true;
                scrollview_timer.Enabled = enabled;
            }
            else // остановка
            {
                scrollview_timer.Enabled = enabled;
                scrollview_timer.Dispose();
            }
        }
        public void scroll_OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, and WPF controls may only be touched from
            // their own thread, so the work is sent through the Dispatcher.
            Dispatcher.Invoke(() =>
            {
                // The 25-unit right padding and the visible scroll bar are swapped for each other,
                // so only one of them is present at a time.
                if(MainWindow.Instance.tabControl.ActualHeight >= main_stack.ActualHeight)
                {
                    scrl_vwr.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden; 
                    scrl_vwr.Padding = new Thickness(0, 0, 25, 0);
                }
                else
                {
                    scrl_vwr.Padding = new Thickness(0, 0, 0, 0);
                    scrl_vwr.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                }
            });
        }
        /// <summary>
        /// Collapsed removes a section from layout, so main_stack shrinks; the next timer tick then
        /// sees the new height and may hide the scroll bar.
        /// </summary>
        private void connection_faq_checked(object sender, RoutedEventArgs e)
        {
            con.Visibility = Visibility.Visible;
        }

        private void connection_faq_unchecked(object sender, RoutedEventArgs e)
        {
            con.Visibility = Visibility.Collapsed;
        }

        private void main_page_faq_checked(object sender, RoutedEventArgs e)
        {
            mainp.Visibility = Visibility.Visible;
        }

        private void main_page_faq_unchecked(object sender, RoutedEventArgs e)
        {
            mainp.Visibility = Visibility.Collapsed;
        }

        private void patient_page_faq_checked(object sender, RoutedEventArgs e)
        {
            patp.Visibility= Visibility.Visible;
        }

        private void patient_page_faq_unchecked(object sender, RoutedEventArgs e)
        {
            patp.Visibility = Visibility.Collapsed;
        }

        private void logs_page_faq_checked(object sender, RoutedEventArgs e)
        {
            logp.Visibility = Visibility.Visible;
        }

        private void logs_page_faq_unchecked(object sender, RoutedEventArgs e)
        {
            logp.Visibility = Visibility.Collapsed;
        }

        private void hotkeys_faq_checked(object sender, RoutedEventArgs e)
        {
            hotk.Visibility = Visibility.Visible;
        }

        private void hotkeys_faq_unchecked(object sender, RoutedEventArgs e)
        {
            hotk.Visibility = Visibility.Collapsed;
        }

        private void menu_page_faq_Checked(object sender, RoutedEventArgs e)
        {
            menu.Visibility = Visibility.Visible;
        }

        private void menu_page_faq_Unchecked(object sender, RoutedEventArgs e)
        {
            menu.Visibility = Visibility.Collapsed;
        }
    }
}
