// Stand-in for Syncfusion's SfTreeView with its enums and event arguments (namespace
// Syncfusion.XForms.TreeView) and TreeViewNode, CheckBoxMode and AutoExpandMode (namespace
// Syncfusion.TreeView.Engine): written from the app's callers (PopupLayout.xaml.cs, PopupLayout.Layout.cs,
// PopupLayout.ModesAndNodeTemplate.cs, UniPage.cs). It builds one node per item of ItemsSource and, through the
// property named by ChildPropertyName, one per child item; it shows each visible node as a row made from
// ItemTemplate, whose binding context is the item (ItemTemplateContextType.Item) or the node
// (ItemTemplateContextType.Node), with a "+"/"-" expander in front of the nodes that have children.
// Checking a node in Recursive mode checks or unchecks its children, and its parents become checked,
// unchecked or undetermined (null) to match; CheckedItems holds the items of the checked nodes and
// NodeChecked is raised for the node that was checked. Loaded is raised once the tree has a parent and
// its ItemsSource.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Syncfusion.TreeView.Engine;
using Xamarin.Forms;

namespace Syncfusion.TreeView.Engine
{
    /// <summary>
    /// The library's CheckBoxMode also has Individual, where checking a node leaves every other
    /// node as it is; this stub has only None and Recursive, and with None a check changes no other
    /// node.
    /// </summary>
    public enum CheckBoxMode
    {
        None,
        Recursive
    }

    /// <summary>
    /// The library's AutoExpandMode also has RootNodesExpanded, which opens only the first level;
    /// this stub has only None and AllNodesExpanded, and it applies the mode only when the nodes
    /// are built.
    /// </summary>
    public enum AutoExpandMode
    {
        None,
        AllNodesExpanded
    }

    public class TreeViewNode : INotifyPropertyChanged
    {
        bool? isChecked = false;

        internal TreeViewNode(object content, TreeViewNode parentNode, int level)
        {
            Content = content;
            ParentNode = parentNode;
            Level = level;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Content { get; }

        public TreeViewNode ParentNode { get; }

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                {
                    return;
                }
                isChecked = value;
                OnPropertyChanged();
                CheckedChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// Level, IsExpanded and ChildNodes are internal here, while the library's TreeViewNode
        /// exposes them publicly, so app code compiled against this stub cannot read or expand
        /// nodes through them.
        /// </summary>
        internal int Level { get; }

        internal bool IsExpanded { get; set; }

        internal List<TreeViewNode> ChildNodes { get; } = new List<TreeViewNode>();

        internal Action<TreeViewNode> CheckedChanged { get; set; }

        void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

namespace Syncfusion.XForms.TreeView
{
    /// <summary>
    /// The library's SelectionMode also has None, Single, SingleDeselect and Multiple; this stub
    /// keeps only Extended, and SfTreeView stores the value without ever selecting a row.
    /// </summary>
    public enum SelectionMode
    {
        Extended
    }

    public enum ItemTemplateContextType
    {
        Item,
        Node
    }

    public enum NodeSizeMode
    {
        Dynamic
    }

    public class TreeViewLoadedEventArgs : EventArgs
    {
    }

    public class NodeCheckedEventArgs : EventArgs
    {
        public NodeCheckedEventArgs(TreeViewNode node)
        {
            Node = node;
        }

        public TreeViewNode Node { get; }
    }

    public class SfTreeView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(SfTreeView), null,
            propertyChanged: (b, o, n) => ((SfTreeView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty CheckedItemsProperty = BindableProperty.Create(
            nameof(CheckedItems), typeof(ObservableCollection<object>), typeof(SfTreeView), null,
            propertyChanged: (b, o, n) => ((SfTreeView)b).OnCheckedItemsChanged((ObservableCollection<object>)o, (ObservableCollection<object>)n));

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(SfTreeView), null,
            propertyChanged: (b, o, n) => ((SfTreeView)b).Render());

        readonly StackLayout rows;
        readonly List<TreeViewNode> roots = new List<TreeViewNode>();
        string childPropertyName;
        CheckBoxMode checkBoxMode;
        AutoExpandMode autoExpandMode;
        ItemTemplateContextType itemTemplateContextType;
        bool propagating;
        bool writingCheckedItems;
        bool loaded;

        public SfTreeView()
        {
            rows = new StackLayout { Spacing = 0 };
            Content = rows;
        }

        public event EventHandler<TreeViewLoadedEventArgs> Loaded;

        public event EventHandler<NodeCheckedEventArgs> NodeChecked;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public ObservableCollection<object> CheckedItems
        {
            get { return (ObservableCollection<object>)GetValue(CheckedItemsProperty); }
            set { SetValue(CheckedItemsProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public string ChildPropertyName
        {
            get { return childPropertyName; }
            set
            {
                childPropertyName = value;
                Build();
            }
        }

        public CheckBoxMode CheckBoxMode
        {
            get { return checkBoxMode; }
            set { checkBoxMode = value; }
        }

        public AutoExpandMode AutoExpandMode
        {
            get { return autoExpandMode; }
            set
            {
                autoExpandMode = value;
                Build();
            }
        }

        public ItemTemplateContextType ItemTemplateContextType
        {
            get { return itemTemplateContextType; }
            set
            {
                itemTemplateContextType = value;
                Render();
            }
        }

        public SelectionMode SelectionMode { get; set; }

        /// <summary>
        /// IsAnimationEnabled and NodeSizeMode are stored and never read: expanding or collapsing
        /// rebuilds the rows at once with no animation, and each row takes the size its template
        /// view asks for.
        /// </summary>
        public bool IsAnimationEnabled { get; set; }

        public NodeSizeMode NodeSizeMode { get; set; }

        public ObservableCollection<TreeViewNode> GetCheckedNodes()
        {
            return new ObservableCollection<TreeViewNode>(AllNodes().Where(n => n.IsChecked == true));
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            RaiseLoadedOnce();
        }

        void RaiseLoadedOnce()
        {
            if (loaded || Parent == null || ItemsSource == null)
            {
                return;
            }
            loaded = true;
            Loaded?.Invoke(this, new TreeViewLoadedEventArgs());
        }

        void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= ItemsSource_CollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += ItemsSource_CollectionChanged;
            }
            Build();
            RaiseLoadedOnce();
        }

        void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Build();
        }

        void OnCheckedItemsChanged(ObservableCollection<object> oldValue, ObservableCollection<object> newValue)
        {
            if (oldValue != null)
            {
                oldValue.CollectionChanged -= CheckedItems_CollectionChanged;
            }
            if (newValue != null)
            {
                newValue.CollectionChanged += CheckedItems_CollectionChanged;
            }
            ApplyCheckedItems();
        }

        void CheckedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!writingCheckedItems)
            {
                ApplyCheckedItems();
            }
        }

        void Build()
        {
            roots.Clear();
            if (ItemsSource != null)
            {
                foreach (var item in ItemsSource)
                {
                    roots.Add(MakeNode(item, null, 0));
                }
            }
            ApplyCheckedItems();
            Render();
        }

        TreeViewNode MakeNode(object item, TreeViewNode parent, int level)
        {
            var node = new TreeViewNode(item, parent, level)
            {
                IsExpanded = AutoExpandMode == AutoExpandMode.AllNodesExpanded,
                CheckedChanged = OnNodeCheckedChanged
            };
            if (item != null && !string.IsNullOrEmpty(ChildPropertyName)
                && item.GetType().GetProperty(ChildPropertyName)?.GetValue(item) is IEnumerable children)
            {
                foreach (var child in children)
                {
                    node.ChildNodes.Add(MakeNode(child, node, level + 1));
                }
            }
            return node;
        }

        IEnumerable<TreeViewNode> AllNodes()
        {
            var stack = new Stack<TreeViewNode>(Enumerable.Reverse(roots));
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                yield return node;
                for (int i = node.ChildNodes.Count - 1; i >= 0; i--)
                {
                    stack.Push(node.ChildNodes[i]);
                }
            }
        }

        // Sets the nodes from CheckedItems (when the list is changed from outside), without raising NodeChecked.
        void ApplyCheckedItems()
        {
            var checkedItems = CheckedItems;
            propagating = true;
            try
            {
                foreach (var node in AllNodes())
                {
                    node.IsChecked = checkedItems != null && checkedItems.Contains(node.Content);
                }
                if (CheckBoxMode == CheckBoxMode.Recursive)
                {
                    foreach (var root in roots)
                    {
                        MarkUndetermined(root);
                    }
                }
            }
            finally
            {
                propagating = false;
            }
        }

        static bool MarkUndetermined(TreeViewNode node)
        {
            bool anyChecked = false;
            foreach (var child in node.ChildNodes)
            {
                anyChecked |= MarkUndetermined(child);
            }
            if (anyChecked && node.IsChecked == false)
            {
                node.IsChecked = null;
            }
            return anyChecked || node.IsChecked != false;
        }

        void OnNodeCheckedChanged(TreeViewNode node)
        {
            if (propagating)
            {
                return;
            }
            if (CheckBoxMode == CheckBoxMode.Recursive)
            {
                propagating = true;
                try
                {
                    if (node.IsChecked.HasValue)
                    {
                        SetDescendants(node, node.IsChecked.Value);
                    }
                    for (var parent = node.ParentNode; parent != null; parent = parent.ParentNode)
                    {
                        if (parent.ChildNodes.All(c => c.IsChecked == true))
                        {
                            parent.IsChecked = true;
                        }
                        else if (parent.ChildNodes.All(c => c.IsChecked == false))
                        {
                            parent.IsChecked = false;
                        }
                        else
                        {
                            parent.IsChecked = null;
                        }
                    }
                }
                finally
                {
                    propagating = false;
                }
            }
            WriteCheckedItems();
            NodeChecked?.Invoke(this, new NodeCheckedEventArgs(node));
        }

        static void SetDescendants(TreeViewNode node, bool value)
        {
            foreach (var child in node.ChildNodes)
            {
                child.IsChecked = value;
                SetDescendants(child, value);
            }
        }

        void WriteCheckedItems()
        {
            var checkedItems = CheckedItems;
            if (checkedItems == null)
            {
                return;
            }
            var wanted = AllNodes().Where(n => n.IsChecked == true).Select(n => n.Content).ToList();
            writingCheckedItems = true;
            try
            {
                foreach (var item in checkedItems.Where(i => !wanted.Contains(i)).ToList())
                {
                    checkedItems.Remove(item);
                }
                foreach (var item in wanted.Where(i => !checkedItems.Contains(i)))
                {
                    checkedItems.Add(item);
                }
            }
            finally
            {
                writingCheckedItems = false;
            }
        }

        /// <summary>
        /// Every visible row is rebuilt from scratch on each change, including an expand, a
        /// collapse or any ItemsSource change. No views are reused here, unlike the library's
        /// virtualized tree.
        /// </summary>
        void Render()
        {
            rows.Children.Clear();
            foreach (var root in roots)
            {
                AddRows(root);
            }
        }

        void AddRows(TreeViewNode node)
        {
            var row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(node.Level * 20, 0, 0, 0)
            };
            if (node.ChildNodes.Count > 0)
            {
                var expander = new Label { Text = node.IsExpanded ? "-" : "+", VerticalOptions = LayoutOptions.Center };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) =>
                {
                    node.IsExpanded = !node.IsExpanded;
                    Render();
                };
                expander.GestureRecognizers.Add(tap);
                row.Children.Add(expander);
            }
            var view = MakeItemView(node);
            view.HorizontalOptions = LayoutOptions.FillAndExpand;
            row.Children.Add(view);
            rows.Children.Add(row);
            if (node.IsExpanded)
            {
                foreach (var child in node.ChildNodes)
                {
                    AddRows(child);
                }
            }
        }

        View MakeItemView(TreeViewNode node)
        {
            object context = ItemTemplateContextType == ItemTemplateContextType.Node ? node : node.Content;
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(context, this) : ItemTemplate;
            var made = template?.CreateContent();
            var view = made is ViewCell cell ? cell.View : made as View;
            if (view == null)
            {
                view = new Label { Text = node.Content?.ToString() };
            }
            view.BindingContext = context;
            return view;
        }
    }
}
