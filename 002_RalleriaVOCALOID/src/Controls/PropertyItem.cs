/*
 * Builds a tree of checkbox-backed nodes over an enum type: leaves hold one enum value, and
 * branches hold child nodes. Value totals the values of the checked leaves, Find looks up the node
 * that owns a given checkbox, and setting IsSelected cascades down the tree.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.Controls;

public class PropertyItem<T> where T : System.Enum
{
    public CheckBox? Checkbox { get; set; }
    public TreeViewItem? TreeViewItem { get; set; }
    public T? Property { get; set; }
    public List<PropertyItem<T>>? Children { get; }
    public PropertyItem(CheckBox checkbox, T property)
    {
        Checkbox = checkbox;
        Property = property;
    }

    public PropertyItem(CheckBox checkbox, TreeViewItem treeViewItem, List<PropertyItem<T>> children)
    {
        Checkbox = checkbox;
        TreeViewItem = treeViewItem;
        Children = children;
    }

    /// <summary>
    /// A branch returns the sum of its children and ignores its own checkbox. A leaf counts only
    /// when it is checked and T is PartProperty or NoteProperty. For example, checked leaves with
    /// values 1 and 4 under one branch give 5.
    /// </summary>
    public int Value()
    {
        if (Children != null)
        {
            int val = 0;
            foreach (PropertyItem<T> child in Children)
            {
                val += child.Value();
            }
            return val;
        }
        if (IsSelected)
        {
            if ((typeof(T) == typeof(PartProperty) || typeof(T) == typeof(NoteProperty)) && Property != null)
            {
                return (int)(object)Property;
            }
        }
        return 0;
    }

    /// <summary>
    /// Searches depth-first, checking this node's checkbox before its children, and returns the
    /// first match or null.
    /// </summary>
    public PropertyItem<T>? Find(object findObject)
    {
        if (Checkbox != null && Checkbox.Equals(findObject))
        {
            return this;
        }

        if (Children != null)
        {
            foreach (PropertyItem<T> child in Children)
            {
                PropertyItem<T>? find = child.Find(findObject);
                if (find != null)
                {
                    return find;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// An indeterminate checkbox reads as false. The setter skips a disabled checkbox but still
    /// pushes the value to every child.
    /// </summary>
    public bool IsSelected
    {
        get
        {
            if (Checkbox != null)
            {
                return Checkbox.IsChecked.GetValueOrDefault();
            }
            return false;
        }
        set
        {
            if (Checkbox != null && Checkbox.IsEnabled)
            {
                Checkbox.IsChecked = value;
            }
            if (Children != null)
            {
                foreach (PropertyItem<T> child in Children)
                {
                    child.IsSelected = value;
                }
            }
        }
    }
}
