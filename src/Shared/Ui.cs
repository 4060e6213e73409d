using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Da.Shared
{
    /// <summary>
    /// Base of the field-less UI unions: a case is its tag, so two values are equal when they are
    /// of the same union and have the same tag.
    /// </summary>
    public abstract class UiCase : IStructuralEquatable
    {
        public int Tag { get; }

        protected UiCase(int tag)
        {
            Tag = tag;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is UiCase other && other.GetType() == GetType() && other.Tag == Tag;
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            return Tag;
        }
    }

    /// <summary>The screens of the main window.</summary>
    public sealed class Screen : UiCase
    {
        public static Screen Timeline { get; } = new Screen(0);
        public static Screen Gantt { get; } = new Screen(1);
        public static Screen Network { get; } = new Screen(2);
        public static Screen Report { get; } = new Screen(3);

        public static Screen[] All { get; } = { Timeline, Gantt, Network, Report };

        private Screen(int tag) : base(tag)
        {
        }

        public override string ToString()
        {
            return new[] { "Timeline", "Gantt", "Network", "Report" }[Tag];
        }
    }

    /// <summary>What the timeline and network nodes are labelled with.</summary>
    public sealed class LabelsMode : UiCase
    {
        public static LabelsMode ActivityIds { get; } = new LabelsMode(0);
        public static LabelsMode ActivityNames { get; } = new LabelsMode(1);

        private LabelsMode(int tag) : base(tag)
        {
        }
    }

    /// <summary>What the timeline and network nodes are coloured by.</summary>
    public sealed class ColorsMode : UiCase
    {
        public static ColorsMode Criticality { get; } = new ColorsMode(0);
        public static ColorsMode EventKind { get; } = new ColorsMode(1);

        private ColorsMode(int tag) : base(tag)
        {
        }
    }

    /// <summary>How the timeline groups its nodes: by period or by the kind of revision.</summary>
    public sealed class TimelinePartitionScheme : UiCase
    {
        public static TimelinePartitionScheme ByPeriod { get; } = new TimelinePartitionScheme(0);
        public static TimelinePartitionScheme ByEventKind { get; } = new TimelinePartitionScheme(1);

        private TimelinePartitionScheme(int tag) : base(tag)
        {
        }
    }

    /// <summary>A single click selects a network node; a double click also opens its activity.</summary>
    public sealed class NodeClickType : UiCase
    {
        public static NodeClickType Single { get; } = new NodeClickType(0);
        public static NodeClickType Double { get; } = new NodeClickType(1);

        private NodeClickType(int tag) : base(tag)
        {
        }
    }

    /// <summary>Whether going to a Gantt activity only selects its row or also scrolls it into view.</summary>
    public sealed class ActivityFocusBehavior : UiCase
    {
        public static ActivityFocusBehavior SelectOnly { get; } = new ActivityFocusBehavior(0);
        public static ActivityFocusBehavior ScrollIntoView { get; } = new ActivityFocusBehavior(1);

        private ActivityFocusBehavior(int tag) : base(tag)
        {
        }
    }

    public enum CurCumChartSeriesMode
    {
        Current,
        Cumulative
    }

    public enum CurCumChartXAxisMode
    {
        Periods,
        Dates
    }

    /// <summary>The detail shown under the Gantt for the selected activity.</summary>
    public enum SelectedActivityDetailsSubView
    {
        Relationships,
        Revisions
    }

    /// <summary>An activity of the analysed dataset, by its id.</summary>
    public readonly struct ElementHandle : IStructuralEquatable, IEquatable<ElementHandle>
    {
        public int id { get; }

        public ElementHandle(int id)
        {
            this.id = id;
        }

        public bool Equals(ElementHandle other)
        {
            return id == other.id;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is ElementHandle other && other.id == id;
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            return id;
        }
    }

    /// <summary>An activity to select in the current screen.</summary>
    public sealed record SelectActivityArgs(int activityId, ActivityFocusBehavior focusBehavior);

    /// <summary>The text to look for among the activities' ids and names.</summary>
    public sealed record FindActivityArgs(string text);

    /// <summary>One page of the network's delay annotations.</summary>
    public sealed record AnnotationPage(string title, string text);

    /// <summary>A Gantt column as the user arranged it.</summary>
    public sealed record GanttColumn(string header, double width);

    /// <summary>A screen's side pane: open or closed, and its width.</summary>
    public readonly struct ScreenPaneState : IStructuralEquatable
    {
        public bool isOpen { get; }
        public double width { get; }

        public ScreenPaneState(bool isOpen, double width)
        {
            this.isOpen = isOpen;
            this.width = width;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is ScreenPaneState other && other.isOpen == isOpen && other.width == width;
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            return HashCode.Combine(isOpen, width);
        }
    }
}

namespace Da
{
    /// <summary>The side panes of the screens that have one.</summary>
    public readonly struct PaneStates : IStructuralEquatable
    {
        public Shared.ScreenPaneState timeline { get; }
        public Shared.ScreenPaneState gantt { get; }
        public Shared.ScreenPaneState network { get; }

        public PaneStates(Shared.ScreenPaneState timeline, Shared.ScreenPaneState gantt, Shared.ScreenPaneState network)
        {
            this.timeline = timeline;
            this.gantt = gantt;
            this.network = network;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is PaneStates other && comp.Equals(other.timeline, timeline) && comp.Equals(other.gantt, gantt)
                && comp.Equals(other.network, network);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            return HashCode.Combine(comp.GetHashCode(timeline), comp.GetHashCode(gantt), comp.GetHashCode(network));
        }
    }

    /// <summary>
    /// A timeline node to select: its index (none clears the selection), whether the list scrolls
    /// to it, and the offset of the selection and how the list applies it.
    /// </summary>
    public sealed record SelectTimelineNodeArgs<TIndex, TScroll, TOffset, TOffsetMode>(
        TIndex index, TScroll scrollIntoView, TOffset offset, TOffsetMode offsetMode);
}
