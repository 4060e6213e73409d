/*
 * Renders the dataset dialog's model into a fresh WPF element tree on each call and keeps no state
 * of its own. Every control's event only sends a Msg through dispatch, and the next model drives
 * the next rebuild. dialog lays out the rows top to bottom, nodeRows recurses through folders down
 * to each file's snapshots, and stepRows turns a flat, leveled list into indented text lines. The
 * row, button and check helpers come from MainView.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Da.Shared;
using static Da.Views.MainView;
using Msg = Da.DatasetManagement.Msg;

namespace Da.Views
{
    /// <summary>
    /// The dataset dialog, built in code: the set's name, encoding and flags, its folders and files
    /// with their snapshots, the unaligned-activities and RDA steps, and the stored sets. Files
    /// dropped on the window come to it as DropFiles (src/Main.cs).
    /// </summary>
    public static class DatasetView
    {
        public static UIElement dialog(DatasetManagement.OpenProjectModel dialog, Action<Msg> dispatch)
        {
            var panel = new GroupBox { Header = "Analysis set: " + dialog.name, Margin = new Thickness(0, 8, 0, 8) };
            var content = new StackPanel();

            // The window is rebuilt after each message, so the name is sent with Rename, not per keystroke.
            var name = new TextBox { Width = 300, Text = dialog.name };
            var rename = new Button { Content = "Rename", Margin = new Thickness(2) };
            // Reads the text box when clicked, so only the text present at that moment is sent.
            rename.Click += (_, __) => dispatch(Msg.NewUpdateAnalysisSetName(name.Text));
            // The items are the names of Types.encodings in their order, so encodingIdx and
            // SelectedIndex both index that same array.
            var encoding = new ComboBox { ItemsSource = Types.encodings.Select(e => e.name).ToArray(), SelectedIndex = dialog.encodingIdx };
            // Attached after the initializer sets SelectedIndex, so building the box sends no
            // message; only the user's choice does.
            encoding.SelectionChanged += (_, __) => dispatch(Msg.NewUpdateAnalysisSetEncodingIdx(encoding.SelectedIndex));
            content.Children.Add(row(new TextBlock { Text = "Name:" }, name, rename, button("New set", Msg.OpenNewDataset, dispatch)));
            content.Children.Add(row(new TextBlock { Text = "Encoding:" }, encoding, button("Make default", Msg.MakeCurrentEncodingDefault, dispatch),
                check("Align activities", dialog.alignActivities, Msg.NewSetShouldAlignActivities, dispatch)));

            // Top-level nodes are labelled with their full path; nodeRows labels deeper ones by
            // file name only.
            foreach (var node in dialog.nodes)
            {
                content.Children.Add(nodeRows(node, node.path, dispatch));
            }
            content.Children.Add(row(
                button("Add files...", Msg.BrowseForFiles, dispatch),
                button("Add folder...", Msg.BrowseForFolder, dispatch),
                button("All snapshots", Msg.NewSetAllSnapshotsAreActive(true), dispatch),
                button("No snapshots", Msg.NewSetAllSnapshotsAreActive(false), dispatch)));
            var actions = row(
                button("Load", Msg.LoadDataset, dispatch),
                button("Cancel", Msg.CancelDialog, dispatch));
            if (dialog.condShowObfuscateButton)
            {
                actions.Children.Add(button("Obfuscate", Msg.ObfuscateDataset, dispatch));
            }
            content.Children.Add(actions);
            // The unaligned-activities step shows only while the model holds its items; Continue
            // and Back end it with their own messages.
            if (dialog.condItemsSource.IsSome)
            {
                content.Children.Add(row(new TextBlock { Text = "Some activities are not aligned across snapshots." },
                    button("Continue", Msg.SubmitUnalignedActivities, dispatch),
                    button("Back", Msg.CancelUnalignedActivities, dispatch)));
                content.Children.Add(stepRows(dialog.condItemsSource.Item,
                    project => $"{project.ProjectCode} {project.ProjectName}: {project.Count} activities off the whole hour",
                    activity => $"{activity.Code} {activity.Name}: {activity.Details}"));
            }
            // Same layout as the step above, for the activities that RDA conversion hides.
            if (dialog.condRdaItemsSource.IsSome)
            {
                content.Children.Add(row(new TextBlock { Text = "Some activities are hidden by RDA conversion." },
                    button("Continue", Msg.SubmitRdaConversion, dispatch),
                    button("Back", Msg.CancelRdaConversion, dispatch)));
                content.Children.Add(stepRows(dialog.condRdaItemsSource.Item,
                    project => $"{project.ProjectCode} {project.ProjectName}: {project.HiddenRdaCount} hidden RDA activities",
                    activity => $"{activity.Code} {activity.Name}"));
            }
            // An F# None option is null at runtime, so this checks for None before Value is read.
            if (dialog.statusText != null)
            {
                content.Children.Add(new TextBlock { Text = dialog.statusText.Value });
            }
            content.Children.Add(row(new TextBlock { Text = "Stored analysis sets:", Margin = new Thickness(0, 8, 0, 0) },
                button("Quick load latest", Msg.RequestQuickLoad, dispatch)));
            for (int i = 0; i < dialog.storedDatasets.Length; i++)
            {
                var stored = dialog.storedDatasets[i];
                // Marks the stored set at openedDatasetIdx; a None index, which is null, marks
                // none.
                var isOpen = dialog.openedDatasetIdx != null && dialog.openedDatasetIdx.Value == i;
                // The messages carry the stored set's key rather than its position i.
                content.Children.Add(row(button(stored.name, Msg.NewOpenStoredDataset(stored.key), dispatch, isOpen),
                    button("Remove", Msg.NewRemoveStoredDataset(stored.key), dispatch)));
            }
            panel.Content = content;
            return panel;
        }

        /// <summary>A folder or file with its check box and Remove button, and below it its children or its snapshots.</summary>
        static UIElement nodeRows(IOpenedDatasetNode node, string label, Action<Msg> dispatch)
        {
            var below = new StackPanel { Margin = new Thickness(20, 0, 0, 0) };
            // Any node that is not a folder is taken to be a file; any other IOpenedDatasetNode
            // type would make the cast below throw InvalidCastException.
            if (node is OpenedFolder folder)
            {
                foreach (var child in folder.children)
                {
                    below.Children.Add(nodeRows(child, Path.GetFileName(child.path), dispatch));
                }
            }
            else
            {
                foreach (var snapshot in ((OpenedXerFile)node).snapshots)
                {
                    // The lambda captures this iteration's snapshot, so each check box sends its
                    // own snapshot id. The date uses the general short format, a date plus a short
                    // time.
                    below.Children.Add(check($"{snapshot.projectName} (data date {snapshot.dataDate:g})", snapshot.isActive,
                        on => Msg.NewSetSnapshotIsActive(snapshot.id, on), dispatch));
                }
            }
            return new StackPanel
            {
                Children =
                {
                    row(check(label, node.isActive, on => Msg.NewSetNodeIsActive(node.id, on), dispatch), button("Remove", Msg.NewRemoveNode(node.id), dispatch)),
                    below,
                },
            };
        }

        /// <summary>
        /// The rows of the unaligned-activities or RDA step, indented by level: a project (level 0),
        /// an activity (level 1), the count of activities not listed (level 2). Their contents are
        /// the anonymous records the dialog's handlers build.
        /// </summary>
        static UIElement stepRows(Controls.SuperListBoxItem[] items, Func<dynamic, string> project, Func<dynamic, string> activity)
        {
            var rows = new StackPanel { Margin = new Thickness(0, 2, 0, 4) };
            foreach (var item in items)
            {
                // Levels 0 and 1 go through the callbacks; any other level is the count of
                // unlisted activities, so Content 12 shows as "12 more".
                var text = item.Level == 0 ? project(item.Content) : item.Level == 1 ? activity(item.Content) : $"{item.Content} more";
                // Indents 16 pixels per level: a project at 0, an activity at 16, the count line
                // at 32.
                rows.Children.Add(new TextBlock { Text = text, Margin = new Thickness(16 * item.Level, 0, 0, 0) });
            }
            return rows;
        }
    }
}
