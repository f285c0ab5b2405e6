/*
 * Lays out chart elements in a two-column, two-row grid, based on which toggle buttons are
 * checked. The static checking dictionary pairs each toggle button with its chart, and its
 * enumeration order decides which chart takes which cell. Both layout methods do nothing unless
 * PatientControl.recordShown is true. Otherwise they make each checked and enabled chart visible
 * and count them. The count then picks cell positions and spans, and the grid's layout is updated
 * at once.
 */
using PulseOximeter_PC_Client;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PulseOximeter_PC_Client
{
    internal class PlotsLogic // Класс - автоматика расположения графиков
    {
        /// <summary>
        /// Sets the Grid attached properties; a span of 2 makes an element cover both columns or
        /// both rows.
        /// </summary>
        private static void SetGridPosition(UIElement elem, int col, int row, int colspan, int rowspan)
        {
            Grid.SetColumn(elem, col);
            Grid.SetRow(elem, row);
            Grid.SetColumnSpan(elem, colspan);
            Grid.SetRowSpan(elem, rowspan);
        }
        public static void LocationLogicHist()
        {
            if (PatientControl.recordShown)
            {
                int counter = 0;
                // Only hrb and satb have histograms; the first checked, enabled key that is
                // neither ends the loop, so keys after it are not examined or counted.
                foreach (var elem in checking)
                {
                    if (elem.Key.IsChecked == true && elem.Key.IsEnabled)
                    {
                            if (elem.Key == PatientControl.Instance.hrb) { PatientControl.SetVisible(PatientControl.Instance.hist1); }
                            else if (elem.Key == PatientControl.Instance.satb) { PatientControl.SetVisible(PatientControl.Instance.hist2); }
                            else break;
                        counter++;
                    }
                }
                switch (counter)
                {
                    case 1:
                        // Takes the first key with IsChecked true in enumeration order, without
                        // checking IsEnabled.
                        var for_drawing_full = checking.Where(x => x.Key.IsChecked == true).FirstOrDefault().Key;
                        var graph1 = new UIElement();
                        if (for_drawing_full == PatientControl.Instance.hrb) { graph1 = PatientControl.Instance.hist1; }
                        else if (for_drawing_full == PatientControl.Instance.satb)   { graph1 = PatientControl.Instance.hist2; }
                        // A single histogram spans 2 columns and 2 rows, filling the whole grid.
                        SetGridPosition(graph1, 0, 0, 2, 2);
                        break;
                    case 2:
                        // Two histograms each span both columns, hist1 in the top row and hist2 in
                        // the bottom row.
                        SetGridPosition(PatientControl.Instance.hist1, 0, 0, 2, 1);
                        SetGridPosition(PatientControl.Instance.hist2, 0, 1, 2, 1);
                        break;
                    case 0:
                        break;
                }
                // Forces measure and arrange now rather than on the next layout pass.
                PatientControl.Instance.hists.UpdateLayout();
            }
        }
        public static void LocationLogic()
        {
            if (PatientControl.recordShown)
            {
                int counter = 0;
                // With no fpg data the pulse toggle is unchecked before counting, so its chart is
                // not shown or given a cell.
                if (PatientControl.fpg_datas.Count == 0) { PatientControl.Instance.pulb.IsChecked = false; }
                foreach (var elem in checking)
                {
                    if (elem.Key.IsChecked == true && elem.Key.IsEnabled)
                    {
                        PatientControl.SetVisible(elem.Value);
                        counter++;
                    }
                }
                switch (counter)
                {
                    case 1:
                        // Like the histogram case, this picks the first checked key whether or not
                        // it is enabled; its chart then fills all four cells.
                        var for_drawing_full = checking.Where(x => x.Key.IsChecked == true).FirstOrDefault().Value;
                        SetGridPosition(for_drawing_full, 0, 0, 2, 2);
                        break;
                    case 2:
                        int counter1 = 0;
                        var graph1 = new UIElement();
                        var graph2 = new UIElement();
                        foreach (var elem in checking)
                        {
                            // After graph1 is set, counter1 becomes 1 and the next line also runs
                            // in the same pass. So graph2 ends as the last checked chart: with hrb
                            // and perb checked, hrb goes on top and perb on the bottom.
                            if (elem.Key.IsChecked == true && counter1 == 0) { graph1 = elem.Value; counter1++; }
                            if (elem.Key.IsChecked == true && counter1 == 1) { graph2 = elem.Value; }
                        }
                        SetGridPosition(graph1, 0, 0, 2, 1);
                        SetGridPosition(graph2, 0, 1, 2, 1);
                        break;
                    case 3:
                        int counter2 = 0;
                        var graph3 = new UIElement();
                        var graph4 = new UIElement();
                        var graph5 = new UIElement();
                        foreach (var elem in checking)
                        {
                            // counter2 counts assigned charts: the first two checked go top-left
                            // and top-right, and the third spans the bottom row; the break at case
                            // 2 leaves only the switch, and later items match no case.
                            if (elem.Key.IsChecked == true) switch (counter2)
                            {
                                case 0:
                                    graph3 = elem.Value; counter2++; continue;
                                case 1:
                                    graph4 = elem.Value; counter2++; continue;
                                case 2:
                                    graph5 = elem.Value; counter2++; break;
                            }
                        }
                        SetGridPosition(graph3, 0, 0, 1, 1);
                        SetGridPosition(graph4, 1, 0, 1, 1);
                        SetGridPosition(graph5, 0, 1, 2, 1);
                        break;
                    case 4:
                        // With all four checked, the cells are fixed by key rather than by order;
                        // indexing throws KeyNotFoundException if any of the four buttons is
                        // missing from the dictionary.
                        var grapha = checking[PatientControl.Instance.hrb];
                        var graphb = checking[PatientControl.Instance.satb];
                        var graphc = checking[PatientControl.Instance.perb];
                        var graphd = checking[PatientControl.Instance.pulb];
                        SetGridPosition(grapha, 0, 0, 1, 1);
                        SetGridPosition(graphb, 1, 0, 1, 1);
                        SetGridPosition(graphc, 0, 1, 1, 1);
                        SetGridPosition(graphd, 1, 1, 1, 1);
                        break;
                    case 0:
                        break;
                }
                PatientControl.Instance.graphs.UpdateLayout();
            }
        }
        
        /// <summary>
        /// Key is the toggle button, value is the chart it controls; it must be filled before
        /// either layout method runs.
        /// </summary>
        public static Dictionary<ToggleButton, UIElement> checking = new Dictionary<ToggleButton, UIElement>();
    }
}
