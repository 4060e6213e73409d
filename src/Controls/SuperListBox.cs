using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Controls
{
    /// <summary>How the list scrolls to a selected row.</summary>
    public enum SuperListBoxSelectionOffsetMode
    {
        /// <summary>Scrolls only as far as needed to show the row.</summary>
        Nearest,
        /// <summary>Puts the row at the top of the list.</summary>
        Top,
        /// <summary>Puts the row in the middle of the list.</summary>
        Center,
    }

    /// <summary>
    /// A row of a SuperListBox: its key, what it shows, its parent's key (-1 for a top-level
    /// row), its indent level and its flags.
    /// </summary>
    public sealed class SuperListBoxItem
    {
        public object Id { get; }
        public object Content { get; }
        public int ParentId { get; }
        public int Level { get; }
        public bool IsSelectable { get; }
        public bool IsExpanded { get; }
        public bool IsSelected { get; }
        public bool IsEditing { get; }
        public bool IsHighlighted { get; }

        public SuperListBoxItem(object id, object content, int parentId, int level, bool isSelectable, bool isExpanded, bool isSelected, bool isEditing, bool isHighlighted)
        {
            Id = id;
            Content = content;
            ParentId = parentId;
            Level = level;
            IsSelectable = isSelectable;
            IsExpanded = isExpanded;
            IsSelected = isSelected;
            IsEditing = isEditing;
            IsHighlighted = isHighlighted;
        }
    }

    /// <summary>
    /// The rows of a hierarchical list, in display order; the view binds to Items.
    /// </summary>
    public sealed class SuperListBox
    {
        public ObservableCollection<SuperListBoxItem> Items { get; } = new ObservableCollection<SuperListBoxItem>();

        /// <summary>
        /// Puts the children of parentId (null: the top-level rows) in the order of their keys in
        /// ids; children whose key is not in ids come after them.
        /// </summary>
        public void ReorderChildren(int? parentId, IEnumerable<int> ids)
        {
            int parent = parentId ?? -1;
            var order = ids.Cast<object>().ToList();
            var children = Items.Where(item => item.ParentId == parent).ToList();
            var ordered = order.Select(id => children.Find(item => Equals(item.Id, id))).Where(item => item != null)
                .Concat(children.Where(item => !order.Contains(item.Id)))
                .ToList();
            var slots = children.Select(item => Items.IndexOf(item)).ToList();
            for (int i = 0; i < slots.Count; i++)
                Items[slots[i]] = ordered[i];
        }

        /// <summary>Inserts a row at position index among the children of its parent.</summary>
        public void InsertAtOrdered(SuperListBoxItem item, int index)
        {
            var siblings = Items.Where(row => row.ParentId == item.ParentId).ToList();
            Items.Insert(index < siblings.Count ? Items.IndexOf(siblings[index]) : Items.Count, item);
        }

        /// <summary>Removes the row with this key.</summary>
        public void Remove(object id)
        {
            var item = Items.FirstOrDefault(row => Equals(row.Id, id));
            if (item != null)
                Items.Remove(item);
        }
    }
}
