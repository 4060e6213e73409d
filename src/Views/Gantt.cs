/*
 * Builds the Gantt screen's lower part again from the model on every rebuild. It starts with a
 * find row. Once a timeline period is chosen, it adds the list of Gantt.shownLines with the stored
 * row selected. If that row is an activity, the sub-view buttons and Gantt.selectedDetails follow.
 * The same lines array feeds both the list and the details, so a row index means the same thing in
 * each. Selection changes and key presses only send messages; the model moves the selection and
 * the next rebuild shows it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Da.Shared;
using Msg = Da.Program.Msg;
using static Da.Views.MainView;

namespace Da.Views
{
    /// <summary>
    /// The Gantt screen's find box, its rows (Gantt.shownLines) as plain text and the selected
    /// activity's details (Gantt.selectedDetails), built in code; every control sends its message
    /// through dispatch.
    /// </summary>
    public static class GanttView
    {
        public static UIElement render(Program.Model model, Action<Msg> dispatch)
        {
            var panel = new StackPanel();
            if (model.isFindActive)
            {
                // The window is rebuilt after each message, so the text is sent with Find, not per keystroke.
                var text = new TextBox { Width = 160, Text = model.findArgs.IsSome ? model.findArgs.Value.text : "" };
                var find = new Button { Content = "Find", Margin = new Thickness(2) };
                find.Click += (_, __) => dispatch(Msg.NewFindActivity(new FindActivityArgs(text.Text)));
                // "Not found" shows only after a search has been sent, so findArgs is set, and no
                // activity was found for it.
                panel.Children.Add(row(text, find, button("Close", Msg.NewSetIsFindActive(false, false), dispatch),
                    new TextBlock { Text = model.findArgs.IsSome && model.activityToFind.IsNone ? "Not found" : "" }));
            }
            else
            {
                panel.Children.Add(row(button("Find...", Msg.NewSetIsFindActive(true, false), dispatch)));
            }

            var lines = Gantt.shownLines(model);
            if (model.timelineNode.IsNone)
            {
                panel.Children.Add(new TextBlock { Text = "Pick a period in the timeline to list its activities." });
                return panel;
            }
            // Rows with a negative activityId are shown flush left and the rest are indented by
            // four spaces. The fixed-width font keeps the indented text aligned.
            var list = new ListBox
            {
                MaxHeight = 400,
                FontFamily = new FontFamily("Consolas"),
                ItemsSource = lines.Select(line => new ListBoxItem { Content = line.activityId < 0 ? line.text : "    " + line.text }).ToArray(),
            };
            // A stored row past the end counts as no selection; for example, with 5 lines a stored
            // row of 7 gives -1.
            var selected = model.ganttSelectedRow.IsSome && model.ganttSelectedRow.Value < lines.Length ? model.ganttSelectedRow.Value : -1;
            // This is set before SelectionChanged is wired up, so restoring the selection on a
            // rebuild sends no message.
            list.SelectedIndex = selected;
            if (selected >= 0)
            {
                // Scrolling waits for Loaded, when the list is part of the window.
                list.Loaded += (_, __) => list.ScrollIntoView(list.SelectedItem);
            }
            list.SelectionChanged += (_, __) => dispatch(Msg.NewGanttSelectRow(Microsoft.FSharp.Core.FSharpValueOption<int>.NewValueSome(list.SelectedIndex)));
            list.PreviewKeyDown += (_, e) =>
            {
                // Up and Down are taken from the list so it does not move its own selection; the
                // model moves it and the rebuild shows the new row.
                if (e.Key == Key.Down || e.Key == Key.Up)
                {
                    e.Handled = true;
                    dispatch(e.Key == Key.Down ? Msg.GanttMoveSelectionDown : Msg.GanttMoveSelectionUp);
                }
            };
            panel.Children.Add(list);

            // Rows with a negative activityId have no details. At this point selected is known to
            // be below lines.Length, so indexing is in range.
            if (selected < 0 || lines[selected].activityId < 0)
            {
                return panel;
            }
            var subView = model.ganttSubView;
            panel.Children.Add(row(
                button("Relationships", Msg.NewGanttChangeSelectedActivitySubView(SelectedActivityDetailsSubView.Relationships), dispatch, subView == SelectedActivityDetailsSubView.Relationships),
                button("Revisions", Msg.NewGanttChangeSelectedActivitySubView(SelectedActivityDetailsSubView.Revisions), dispatch, subView == SelectedActivityDetailsSubView.Revisions)));
            foreach (var detail in Gantt.selectedDetails(model, lines))
            {
                // A relationship selects the activity at its other end.
                panel.Children.Add(detail.activityId < 0
                    ? new TextBlock { Text = detail.text }
                    : button(detail.text, Msg.NewSelectActivity(new SelectActivityArgs(detail.activityId, ActivityFocusBehavior.ScrollIntoView)), dispatch));
            }
            return panel;
        }
    }
}
