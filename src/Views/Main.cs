/*
 * Rebuilds the whole main window from the model after each update. It shows a toolbar, a status
 * line, an optional error and a cancel button, then either the dataset dialog or the analysis. The
 * analysis part holds the target and near-critical settings, one button per screen, and the chosen
 * screen's controls, with the Gantt and report screens delegated to GanttView and ReportView. Text
 * typed into boxes stays in the controls and is read only when its button is clicked, because
 * every message leads to a fresh build. The row, button and check helpers at the end are shared by
 * the other views; they send a fixed message, or one built from the new check state, through
 * dispatch.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Da.Shared;
using Microsoft.FSharp.Core;
using Msg = Da.Program.Msg;

namespace Da.Views
{
    /// <summary>
    /// The main window, built in code: the toolbar, the dataset dialog while it is open, the
    /// analysis state and the settings of the chosen screen. It is rebuilt from the model after
    /// each update; every control sends its message through dispatch.
    /// </summary>
    public static class MainView
    {
        /// <summary>
        /// The title is set on every call, and when the model asks to shut down, nothing else is
        /// built.
        /// </summary>
        public static void render(Window window, Program.Model model, Action<Msg> dispatch)
        {
            window.Title = model.title;
            if (model.shutDown)
            {
                Application.Current.Shutdown();
                return;
            }
            var root = new StackPanel { Margin = new Thickness(8) };
            root.Children.Add(row(
                button("Open dataset...", Msg.OpenDataset, dispatch),
                button("Exit", Msg.Exit, dispatch)));
            root.Children.Add(new TextBlock { Text = model.status, Margin = new Thickness(0, 4, 0, 4) });
            if (model.error.IsSome)
            {
                root.Children.Add(new TextBlock { Text = "Error: " + model.error.Value.Message, Foreground = System.Windows.Media.Brushes.DarkRed });
            }
            // While processing runs, Cancel carries the current restoration step, or NoRestoration
            // when the model has none.
            if (model.processing.IsSome)
            {
                var step = model.restorationStep.IsSome ? model.restorationStep.Value : Program.RestorationStep.NoRestoration;
                root.Children.Add(button("Cancel processing", Msg.NewCancelDatasetProcessing(step), dispatch));
            }
            // An open dataset dialog takes the place of the analysis view; its own messages are
            // wrapped in DatasetManagement before they reach dispatch.
            if (model.datasetDialog.IsSome)
            {
                root.Children.Add(datasetDialog(model.datasetDialog.Value, m => dispatch(Msg.NewDatasetManagement(m))));
            }
            else if (model.analysis.IsSome)
            {
                root.Children.Add(analysis(model, model.analysis.Value, dispatch));
            }
            // The new tree replaces the window's whole content, so no control or its state
            // survives from the previous build.
            window.Content = new ScrollViewer { Content = root };
        }

        static UIElement datasetDialog(DatasetManagement.OpenProjectModel dialog, Action<DatasetManagement.Msg> dispatch) =>
            DatasetView.dialog(dialog, dispatch);

        /// <summary>
        /// The analysis summary line, the target and near-critical settings, the screen buttons,
        /// and the chosen screen below them.
        /// </summary>
        static UIElement analysis(Program.Model model, Program.Analysis analysis, Action<Msg> dispatch)
        {
            var panel = new StackPanel();
            // An activity's id is its index in this codes array, which is why the target's code is
            // looked up by position and a typed code is turned back into an id by its position.
            var codes = analysis.partitioned.analyzed.loaded.unifiedSchedule.activities.codes.rawArrayUnsafe;
            // A target activity shows its code; any other backward-pass target is shown as
            // "project finish".
            var target = model.backwardPassTarget is Primavera.Scheduling.Engine.BackwardPassTarget.Activity activity ? codes[activity.Item] : "project finish";
            panel.Children.Add(new TextBlock
            {
                Text = $"{analysis.name}: {analysis.partitioned.diffs.rawArrayUnsafe.Length} periods, analysed in {analysis.duration.TotalSeconds:0.0} s; target {target}; near-critical {model.nearCriticalDays} days",
            });

            var targetCode = new TextBox { Width = 120 };
            var setTarget = new Button { Content = "Set target activity", Margin = new Thickness(2) };
            setTarget.Click += (_, __) =>
            {
                // The trimmed text must equal a code exactly, including case. With duplicate codes
                // the first one wins. An unknown code sends nothing and shows no message.
                int id = Array.IndexOf(codes, targetCode.Text.Trim());
                if (id >= 0)
                {
                    dispatch(Msg.NewSetTargetActivityView(new ElementHandle(id)));
                }
            };
            panel.Children.Add(row(targetCode, setTarget));

            // The edit box starts from the model's pending value, not from the applied
            // near-critical days.
            if (model.nearCriticalEdit.IsSome)
            {
                // The window is rebuilt after each message, so the edit is sent with Apply, not per keystroke.
                var days = new TextBox { Width = 60, Text = model.nearCriticalEdit.Value.ToString() };
                var apply = new Button { Content = "Apply", Margin = new Thickness(2) };
                apply.Click += (_, __) =>
                {
                    // The text is parsed with the current culture; text that is not a number sends
                    // nothing and leaves the edit open.
                    if (double.TryParse(days.Text, out var value))
                    {
                        // The edit and the submit go as one compound message in this order, so the
                        // submit acts on the value just typed.
                        dispatch(Msg.NewCompoundMsg(new[] { Msg.NewEditNearCritical(value), Msg.SubmitNearCriticalEdit }));
                    }
                };
                panel.Children.Add(row(new TextBlock { Text = "Near-critical days:" }, days, apply, button("Cancel", Msg.CancelNearCriticalEdit, dispatch)));
            }
            else
            {
                panel.Children.Add(row(button("Edit near-critical...", Msg.StartNearCriticalEdit, dispatch), button("Clear near-critical", Msg.ClearNearCritical, dispatch)));
            }

            // One button per screen, in the order of Screen.All; the one equal to the model's
            // screen is bold.
            panel.Children.Add(row(Screen.All.Select(screen => (UIElement)button(screen.ToString(), Msg.NewSelectScreen(screen), dispatch, screen.Equals(model.screen, null))).ToArray()));
            // Tags 0, 1 and 2 select the timeline, Gantt and network screens; every other tag
            // shows the report.
            panel.Children.Add(model.screen.Tag switch
            {
                0 => timeline(model, dispatch),
                1 => gantt(model, dispatch),
                2 => network(model, dispatch),
                _ => report(model, dispatch),
            });
            return panel;
        }

        /// <summary>
        /// Each check box stands for a choice between two values and sends the one its new state
        /// picks; for example, clearing "By event kind" sends ByPeriod and clearing "Colour by
        /// event kind" sends Criticality.
        /// </summary>
        static UIElement timeline(Program.Model model, Action<Msg> dispatch)
        {
            var panel = new StackPanel
            {
                Children =
                {
                    row(check("By event kind", model.partitionScheme.Tag == TimelinePartitionScheme.ByEventKind.Tag,
                            on => Msg.NewSetPartitionScheme(on ? TimelinePartitionScheme.ByEventKind : TimelinePartitionScheme.ByPeriod), dispatch),
                        check("Names as labels", model.labelsMode.Tag == LabelsMode.ActivityNames.Tag, on => Msg.NewSetLabelsMode(on ? LabelsMode.ActivityNames : LabelsMode.ActivityIds), dispatch),
                        check("Colour by event kind", model.colorsMode.Tag == ColorsMode.EventKind.Tag, on => Msg.NewSetColorsMode(on ? ColorsMode.EventKind : ColorsMode.Criticality), dispatch),
                        check("Legend", model.isLegendPaneExpanded, Msg.NewSetIsLegendPaneExpanded, dispatch),
                        check("Delay annotations", model.showDelayAnnotations, Msg.NewSetShowDelayAnnotations, dispatch)),
                },
            };
            panel.Children.Add(periods(model, dispatch));
            return panel;
        }

        /// <summary>
        /// The periods, a list that selects the timeline node, and the selected period's revisions
        /// grouped by kind, each group in the order of its kind's sort keys, which it offers to change.
        /// </summary>
        static UIElement periods(Program.Model model, Action<Msg> dispatch)
        {
            // Reached only from the analysis view, which is built only when the model has an
            // analysis, so Value is present.
            var analysis = model.analysis.Value;
            var baseDate = analysis.partitioned.analyzed.loaded.baseDate;
            // Each period's dates are the base date plus the snapshot's dataDate in minutes, in
            // the general short format. The number shown is periodIdx plus one, so periodIdx 0 is
            // "Period 1".
            var list = new ListBox
            {
                MaxHeight = 200,
                ItemsSource = analysis.partitioned.diffs.rawArrayUnsafe
                    .Select(d => $"Period {d.periodIdx + 1}: {baseDate.AddMinutes(d.snapshotBefore.dataDate):g} to {baseDate.AddMinutes(d.snapshotAfter.dataDate):g}").ToArray(),
            };
            var node = model.timelineNode;
            // With no timeline node, or a node without an index, the period is -1 and the list has
            // no selection.
            var period = node.IsSome && node.Value.index.IsSome ? node.Value.index.Value : -1;
            // Set before the handler below is attached, so rebuilding the list does not send a
            // selection message.
            list.SelectedIndex = period;
            list.SelectionChanged += (_, __) => dispatch(Msg.NewSelectTimelineNode(FSharpValueOption<SelectTimelineNodeArgs<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>>.NewValueSome(
                new SelectTimelineNodeArgs<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>(
                    FSharpValueOption<int>.NewValueSome(list.SelectedIndex), true, 0, Controls.SuperListBoxSelectionOffsetMode.Nearest))));
            var panel = new StackPanel { Children = { list } };
            // A period with no entry in the revisions cache shows just the list.
            if (period < 0 || period >= analysis.cache.revisions.rawArrayUnsafe.Length)
            {
                return panel;
            }
            // Revisions are grouped by the tag of their kind and the groups appear in tag order.
            foreach (var group in analysis.cache.revisions.rawArrayUnsafe[period].GroupBy(r => r.kind.Tag).OrderBy(g => g.Key))
            {
                // The group's first revision stands for the whole group. Its event's type name,
                // with the length of "Annotated" cut from the front, is the heading; for example,
                // AnnotatedLagChanged becomes LagChanged.
                var first = group.First();
                panel.Children.Add(new TextBlock { Text = first.props.Event.GetType().Name.Substring("Annotated".Length), FontWeight = FontWeights.Bold, Margin = new Thickness(0, 6, 0, 2) });
                // The sort keys offered depend on the first revision's event and target, since the
                // other rows of the group are not looked at.
                panel.Children.Add(sortKeys(first.kind, first.props));
                // Each group is listed in the order TimelineModule.sortRevisions gives for its
                // kind under the model's sort keys.
                foreach (var props in TimelineModule.sortRevisions(first.kind, model.revisionSortKeys, group.Select(r => r.props)))
                {
                    panel.Children.Add(new TextBlock { Text = describe(props) });
                }
            }
            return panel;

            // Key 1 and key 2 of a kind with their directions, among the keys its rows carry: the
            // code, a structure change's counts, a duration or lag change, the floats, an edited calendar's activities.
            UIElement sortKeys(SyntheticEventKind kind, ScheduleRevisionProps props)
            {
                // Code is offered for every kind; the other keys are added only when the first row
                // carries them, and the list order is the order of the combo box items.
                var keys = new System.Collections.Generic.List<(string, RevisionKey)> { ("Code", RevisionKey.Code) };
                if (props.TargetProps is RevisionTargetProps.StructureChange)
                {
                    keys.AddRange(new[]
                    {
                        ("Added activities", RevisionKey.NumAddedActivities), ("Removed activities", RevisionKey.NumRemovedActivities),
                        ("Added relationships", RevisionKey.NumAddedRelationships), ("Removed relationships", RevisionKey.NumRemovedRelationships),
                    });
                }
                var change = props.Event is AnnotatedSyntheticEvent.AnnotatedForecastDurationChanged || props.Event is AnnotatedSyntheticEvent.AnnotatedLagChanged;
                if (change)
                {
                    keys.AddRange(new[] { ("Change", RevisionKey.Change), ("Absolute change", RevisionKey.AbsoluteChange) });
                }
                // Float keys come with duration and lag changes as well as with float events,
                // since describe shows floats for all three.
                if (change || props.Event is AnnotatedSyntheticEvent.Case<FloatAnnotation>)
                {
                    keys.AddRange(new[] { ("Float before", RevisionKey.FloatBefore), ("Float after", RevisionKey.FloatAfter) });
                }
                if (props.Event is AnnotatedSyntheticEvent.AnnotatedCalendarEdited)
                {
                    keys.Add(("Activities on the calendar", RevisionKey.NumActivitiesAfter));
                }
                var sorted = row(new TextBlock { Text = "Sorted by" });
                // Two keys, numbered from 1; the model stores them per kind tag, and index
                // keyNumber - 1 is the key's position.
                for (var number = 1; number <= 2; number++)
                {
                    // A copy for the handlers below. The loop variable is one variable shared by
                    // every iteration, so without the copy both handlers would send 3 once the
                    // loop ends.
                    var keyNumber = number;
                    var (key, direction) = model.revisionSortKeys.keysByKind[kind.Tag][keyNumber - 1];
                    // A stored key that is not in this kind's list leaves the box with no
                    // selection (index -1). The index is set before the handler is attached, so it
                    // sends no message.
                    var keyBox = new ComboBox { ItemsSource = keys.Select(k => k.Item1).ToArray(), SelectedIndex = keys.FindIndex(k => k.Item2.Tag == key.Tag) };
                    keyBox.SelectionChanged += (_, __) => dispatch(Msg.NewChangeRevisionSortKey(kind, keyNumber, keys[keyBox.SelectedIndex].Item2));
                    sorted.Children.Add(keyBox);
                    sorted.Children.Add(check("descending", direction.Tag == RevisionKeyDirection.Descending.Tag,
                        on => Msg.NewChangeRevisionSortKeyDirection(kind, keyNumber, on ? RevisionKeyDirection.Descending : RevisionKeyDirection.Ascending), dispatch));
                }
                return sorted;
            }
        }

        /// <summary>A revision's code and what it changed; durations, lags and floats in working hours.</summary>
        static string describe(ScheduleRevisionProps props)
        {
            // int.MaxValue prints as "-"; other values are minutes shown as hours with at most one
            // decimal, so 90 gives "1.5h" and 60 gives "1h".
            string hours(int minutes) => minutes == int.MaxValue ? "-" : (minutes / 60.0).ToString("0.#") + "h";
            // Event kinds not matched here add no detail beyond the code.
            var detail = props.Event switch
            {
                AnnotatedSyntheticEvent.Case<FloatAnnotation> e => $"float {hours(e.Item.beforeFloat)} to {hours(e.Item.afterFloat)}",
                AnnotatedSyntheticEvent.AnnotatedForecastDurationChanged e =>
                    $"duration {hours(e.Item.@event.durationBefore)} to {hours(e.Item.@event.durationAfter)}, float {hours(e.Item.beforeFloat)} to {hours(e.Item.afterFloat)}",
                AnnotatedSyntheticEvent.AnnotatedLagChanged e =>
                    $"lag {hours(e.Item.@event.before)} to {hours(e.Item.@event.after)}, float {hours(e.Item.beforeFloat)} to {hours(e.Item.afterFloat)}",
                AnnotatedSyntheticEvent.AnnotatedCalendarEdited e => $"{e.Item.numActivitiesAfter} activities on it",
                _ => "",
            };
            // A structure change puts its counts before the event detail. For example, 2
            // activities added, 1 removed, 0 relationships added and 3 removed gives "activities
            // +2 -1, relationships +0 -3, " followed by the detail.
            if (props.TargetProps is RevisionTargetProps.StructureChange structure)
            {
                var counts = structure.Item;
                detail = $"activities +{counts.numAddedActs} -{counts.numRemovedActs}, relationships +{counts.numAddedRels} -{counts.numRemovedRels}, {detail}";
            }
            return props.Code + ": " + detail;
        }

        /// <summary>
        /// The Gantt options row, the filter row and the navigation row, then GanttView's find box,
        /// list and details, then the export controls.
        /// </summary>
        static UIElement gantt(Program.Model model, Action<Msg> dispatch)
        {
            var options = model.ganttOptions;
            // Label and filter pairs; each gets a check box that is ticked when the filter is in
            // the active set and that turns that filter on or off.
            var filters = new[]
            {
                ("Driving path (period)", Gantt.BuiltInActivityFilter.DrivingPathFromPeriod), ("Driving path (all periods)", Gantt.BuiltInActivityFilter.DrivingPathFromAllPeriods),
                ("Critical", Gantt.BuiltInActivityFilter.Critical), ("Near-critical", Gantt.BuiltInActivityFilter.NearCritical),
                ("Non-critical", Gantt.BuiltInActivityFilter.NonCritical), ("Unstarted", Gantt.BuiltInActivityFilter.Unstarted),
                ("In progress", Gantt.BuiltInActivityFilter.InProgress), ("Complete", Gantt.BuiltInActivityFilter.Complete),
            };
            var panel = new StackPanel
            {
                Children =
                {
                    row(check("Ascending", options.sortAscending, Msg.NewSetGanttSortFieldIsAscending, dispatch),
                        check("Group by WBS", options.groupByWbs, Msg.NewSetGanttIsGroupedByWbs, dispatch),
                        check("Filter", options.enableFiltering, Msg.NewSetGanttIsFilteringEnabled, dispatch),
                        check("All filters must match", options.mustMatchAllFilters, Msg.NewSetGanttMustAllFiltersMatch, dispatch),
                        check("Lock", model.ganttLocked, Msg.NewSetGanttLock, dispatch),
                        check("Exception lines", model.ganttShowExceptionLines, Msg.NewSetGanttShowExceptionLines, dispatch)),
                    row(filters.Select(f => (UIElement)check(f.Item1, options.activeFilters.Contains(f.Item2), on => Msg.NewSetGanttFilterIsActive(f.Item2, on), dispatch)).ToArray()),
                    row(button("Collapse all", Msg.GanttCollapseAll, dispatch), button("Expand all", Msg.GanttExpandAll, dispatch),
                        button("Up", Msg.GanttMoveSelectionUp, dispatch), button("Down", Msg.GanttMoveSelectionDown, dispatch),
                        new TextBlock { Text = model.ganttSelectedRow.IsSome ? "Row " + model.ganttSelectedRow.Value : "" }),
                },
            };
            panel.Children.Add(GanttView.render(model, dispatch));
            // Export settings stay shown from launch until Close; before that, a single button
            // launches them.
            panel.Children.Add(model.ganttExport.IsSome
                ? export("Schedules", model.ganttExport.Value, Msg.ExportGantt, Msg.CancelGanttExport, Msg.CloseGanttExport, dispatch)
                : button("Export schedules...", Msg.LaunchGanttExport, dispatch));
            return panel;
        }

        static UIElement network(Program.Model model, Action<Msg> dispatch)
        {
            // annotationPage is used as an index into the pages, and with no pages the label says
            // so instead.
            var page = model.annotationPages.Length == 0 ? "No annotations" : model.annotationPages[model.annotationPage].title;
            return row(button("Previous", Msg.PrevAnnotationPage, dispatch), new TextBlock { Text = page }, button("Next", Msg.NextAnnotationPage, dispatch));
        }

        /// <summary>
        /// Two chart-mode check boxes, each switching between two values, then the report sections
        /// and the export controls.
        /// </summary>
        static UIElement report(Program.Model model, Action<Msg> dispatch)
        {
            var panel = new StackPanel
            {
                Children =
                {
                    row(check("Cumulative", model.curCumSeriesMode == CurCumChartSeriesMode.Cumulative,
                            on => Msg.NewSetOverallCurCumChartSeriesMode(on ? CurCumChartSeriesMode.Cumulative : CurCumChartSeriesMode.Current), dispatch),
                        check("Dates on the axis", model.curCumXAxisMode == CurCumChartXAxisMode.Dates,
                            on => Msg.NewSetOverallCurCumChartXAxisMode(on ? CurCumChartXAxisMode.Dates : CurCumChartXAxisMode.Periods), dispatch)),
                },
            };
            panel.Children.Add(ReportView.sections(model, dispatch));
            panel.Children.Add(model.reportExport.IsSome
                ? export("Report", model.reportExport.Value, Msg.ExportReport, Msg.CancelReportExport, Msg.CloseReportExport, dispatch)
                : button("Export report...", Msg.LaunchReportExport, dispatch));
            return panel;
        }

        static UIElement export<TError>(string what, Program.ExportState<TError> state, Msg start, Msg cancel, Msg close, Action<Msg> dispatch)
        {
            // Checked in this order: a running export wins over any earlier outcome. An outcome
            // with tag 0 is cancelled. Otherwise an error present means failure and none means
            // done.
            string outcome = state.running.IsSome ? "Exporting..."
                : state.outcome.IsNone ? ""
                : state.outcome.Value.Tag == 0 ? "Cancelled"
                : state.outcome.Value.Item.IsSome ? "Failed: " + state.outcome.Value.Item.Value
                : "Done";
            var folder = new TextBlock { Text = what + " to " + state.folder };
            // The command sets the folder in the export's view model; the window is not rebuilt for it, so the label follows here.
            var browse = new Button { Content = "Browse…", Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2) };
            // The command is bound to this export's view model, and it is made on each rebuild.
            var browseCommand = new Report.Core.BrowseExportPathCommand(state.vm);
            browse.Click += (_, __) =>
            {
                browseCommand.Execute(null);
                folder.Text = what + " to " + state.folder;
            };
            return row(folder, browse, button("Export", start, dispatch), button("Cancel", cancel, dispatch),
                button("Close", close, dispatch), new TextBlock { Text = outcome });
        }

        /// <summary>
        /// Lays the children out left to right in the order given.
        /// </summary>
        internal static StackPanel row(params UIElement[] children)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
            foreach (var child in children)
            {
                panel.Children.Add(child);
            }
            return panel;
        }

        /// <summary>
        /// The message is fixed when the button is built and is sent unchanged on each click;
        /// isCurrent only makes the text bold.
        /// </summary>
        internal static Button button<TMsg>(string text, TMsg msg, Action<TMsg> dispatch, bool isCurrent = false)
        {
            var button = new Button { Content = text, Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2), FontWeight = isCurrent ? FontWeights.Bold : FontWeights.Normal };
            button.Click += (_, __) => dispatch(msg);
            return button;
        }

        /// <summary>
        /// The message is built from the box's state after the click, with a null state counting as
        /// unchecked. Listening to Click rather than Checked means setting IsChecked during the
        /// build sends nothing.
        /// </summary>
        internal static CheckBox check<TMsg>(string text, bool isChecked, Func<bool, TMsg> msg, Action<TMsg> dispatch)
        {
            var box = new CheckBox { Content = text, IsChecked = isChecked, Margin = new Thickness(4, 2, 4, 2) };
            box.Click += (_, __) => dispatch(msg(box.IsChecked == true));
            return box;
        }
    }
}
