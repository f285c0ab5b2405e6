/*
 * Maps key presses to actions on the main window's pages. keyDown_loader first handles keys for
 * the page whose toggle is checked: plain letters and Ctrl+digit on the patient page, L on the
 * logs page. It then handles Ctrl shortcuts that switch pages or step through the port list on any
 * page. Buttons are pressed by raising their Click event, and some presses first check IsEnabled.
 */
using PulseOximeter_PC_Client;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Input;

namespace PulseOximeter_PC_Client
{
    internal class HotKeys // Горячие клавиши на странице
    {
        public static void keyDown_loader(object sender, KeyEventArgs e) // Сами хоткеи
        {
            if (MainWindow.Instance.Patient_Button.IsChecked == true) // Если выбрана страница с информацией о пациенте
            {
                // This switch ignores modifiers, so Ctrl+V toggles the chart button just as V
                // does.
                switch (e.Key)
                {
                    case Key.V: // показать графики
                        // The ternary turns true into false and both false and null into true, so
                        // an indeterminate button becomes checked.
                        PatientControl.Instance.chart_button.IsChecked = PatientControl.Instance.chart_button.IsChecked == true ? false : true; break;
                    case Key.S: // сохранить результат
                        // RaiseEvent delivers Click even to a disabled button, so IsEnabled is
                        // checked first; load_Button is raised without that check.
                        if (PatientControl.Instance.save_Button.IsEnabled) { PatientControl.Instance.save_Button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); } break;
                    case Key.O: // загрузить результат
                        PatientControl.Instance.load_Button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); break;
                    case Key.L: // просмотреть логи
                        if (PatientControl.Instance.show_Button.IsEnabled) { PatientControl.Instance.show_Button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); } break;
                }
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    switch (e.Key)
                    {
                        // Each case matches the digit in either the top row or the numeric keypad.
                        case Key.D1 or Key.NumPad1: // 1-я из 4 кнопок
                            PatientControl.Instance.hrb.IsChecked = PatientControl.Instance.hrb.IsChecked == true ? false : true; break;
                        case Key.D2 or Key.NumPad2: // 2-я из 4 кнопок
                            PatientControl.Instance.satb.IsChecked = PatientControl.Instance.satb.IsChecked == true ? false : true; break;
                        case Key.D3 or Key.NumPad3: // 3-я из 4 кнопок
                            PatientControl.Instance.perb.IsChecked = PatientControl.Instance.perb.IsChecked == true ? false : true; break;
                        case Key.D4 or Key.NumPad4: // 4-я из 4 кнопок
                            PatientControl.Instance.pulb.IsChecked = PatientControl.Instance.pulb.IsChecked == true ? false : true; break;
                    }
                }
            }
            else
            {
                // Reached only when the patient page is not selected; L presses the logs page's
                // show button when it is enabled.
                if (MainWindow.Instance.Log_Button.IsChecked == true && LogsControl.Instance.show_Button.IsEnabled)
                {
                    if (e.Key == Key.L) { LogsControl.Instance.show_Button.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent)); }
                }
            }
            // Runs after the page-specific handling, whatever page is selected.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) // Основные сочетания  клавиш - переходы по страницам и команды
            {
                switch (e.Key)
                {
                    case Key.M: // главная страница
                        MainWindow.Instance.Home_Button.IsChecked = true; break;
                    case Key.P: // страница пациента
                        MainWindow.Instance.Patient_Button.IsChecked = true; break;
                    case Key.J: // страница журнала
                        MainWindow.Instance.Log_Button.IsChecked = true; break;
                    case Key.H: // страница помощи
                        MainWindow.Instance.Help_Button.IsChecked = true; break;
                    case Key.N:
                        int nextPortindex = MainWindow.Instance.portsList.SelectedIndex;
                        // Moves to the next port and wraps: with 3 items, index 2 goes to 0 and
                        // index 0 goes to 1; with nothing selected (-1) it goes to 0.
                        MainWindow.Instance.portsList.SelectedIndex = nextPortindex == MainWindow.Instance.portsList.Items.Count - 1 ? 0 : nextPortindex + 1;
                        break;
                }
            }
        }
    }
}
