/*
 * Shows a checkable, nested list of locations inside a scroll view. Each LocationTreeItem in
 * ItemsSource is turned, with its whole subtree, into an xTreeViewNode carrying an SfCheckBox, and
 * root nodes are stacked as rows in one vertical layout. Changes to ItemsSource add or remove root
 * nodes, and changes to RootNodes reach the layout through RenderNodes. Ticking or unticking a box
 * keeps CheckedItems in step and, unless IsWorking is set, makes that node the SelectedItem. A box
 * starts ticked when its location is already in CheckedItems at the time its node is built.
 */
using Shiny;
using Syncfusion.XForms.Buttons;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;
using BriroVan.Models;
using BriroVan.Services;

namespace BriroVan
{
    public class TreeView : ScrollView
    {
        /// <summary>
        /// Each TreeView that does not set ItemsSource gets a default collection of its own.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
       BindableProperty.Create(propertyName: "ItemsSource", returnType: typeof(ObservableCollection<LocationTreeItem>), declaringType: typeof(TreeView), defaultValueCreator: b => new ObservableCollection<LocationTreeItem>(),
           propertyChanged: ItemsSourcePropertyChaged);
      
        /// <summary>
        /// Holds the LocationTreeItem objects whose boxes are ticked; membership is tested with
        /// Contains, so a box starts ticked only if this list holds that item by its equality.
        /// </summary>
        public static readonly BindableProperty CheckedItemsProperty =
          BindableProperty.Create(propertyName: "CheckedItems", returnType: typeof(ObservableCollection<object>),
              declaringType: typeof(TreeView), defaultValueCreator: b => new ObservableCollection<object>(),
              propertyChanged: CheckedItemsPropertyChaged);

        /// <summary>
        /// The items already in ItemsSource become the root nodes, and items added later are
        /// appended. A removed item takes its node away; any other change without new items
        /// (reset) replaces RootNodes with an empty collection.
        /// </summary>
        private static void ItemsSourcePropertyChaged(BindableObject bindable, object oldValue, object newValue)
        {
            var thiss = bindable as TreeView;

            // The handler is kept in a field because a new lambda could not be detached; removing
            // it stops the old collection from editing this tree.
            if (oldValue != null)
            {
                (oldValue as INotifyCollectionChanged).CollectionChanged -= thiss.ItemsSourceChanged;
            }

            if (newValue != null)
            {
                // Existing items become root nodes at once, each built recursively with all its
                // child locations.
                thiss.RootNodes = new ObservableCollection<xTreeViewNode>(((IEnumerable<LocationTreeItem>)newValue).Select(item => CreateTreeViewNode(item, thiss.CheckedItems)));
                (newValue as INotifyCollectionChanged).CollectionChanged += thiss.ItemsSourceChanged = new NotifyCollectionChangedEventHandler((s, e) =>
                {
                    if (e.NewItems != null)
                    {
                        var values = thiss.RootNodes ?? new ObservableCollection<xTreeViewNode>();
                        foreach (object item in e.NewItems)
                        {
                            if (!values.Contains(item))
                            {
                                values.Add(CreateTreeViewNode((LocationTreeItem)item, thiss.CheckedItems));
                            }
                        }
                        // Assigning RootNodes runs its setter, which renders any node that is not
                        // yet a row of the layout.
                        thiss.RootNodes = values;
                    }
                    else if (e.OldItems != null)
                    {
                        // A root node is matched by reference to the removed item; when none
                        // matches, FirstOrDefault gives null and Remove leaves the collection
                        // unchanged.
                        foreach (LocationTreeItem item in e.OldItems)
                            thiss.RootNodes.Remove(thiss.RootNodes.FirstOrDefault(n => n.LOCATION == item));
                    }
                    else
                    {
                        thiss.RootNodes = new ObservableCollection<xTreeViewNode>();
                    }
                });

            }

        }
        /// <summary>The handler attached to the current ItemsSource, so it can be detached again.</summary>
        NotifyCollectionChangedEventHandler ItemsSourceChanged;
        private static void CheckedItemsPropertyChaged(BindableObject bindable, object oldValue, object newValue)
        {
            var thiss = bindable as TreeView;
            if (oldValue != null)
            {
                (oldValue as INotifyCollectionChanged).CollectionChanged -= new NotifyCollectionChangedEventHandler((s, e) =>
                {
                    
                });
            }

            if (newValue != null)
            {

                (newValue as INotifyCollectionChanged).CollectionChanged += new NotifyCollectionChangedEventHandler((s, e) =>
                { 
                    
                });

            }


        }

        private xTreeViewNode _SelectedItem;
        public xTreeViewNode SelectedItem
        {
            get { return _SelectedItem; }
            // Setting the same node does nothing and raises no event; otherwise the previous node
            // is marked unselected before the event fires, and the new node's IsSelected flag is
            // not set here.
            set
            {
                if (_SelectedItem == value)
                    return;

                if (_SelectedItem != null)
                    _SelectedItem.IsSelected = false;

                _SelectedItem = value;
                SelectedItemChanged?.Invoke(this, new EventArgs());

            }
        }

        public event EventHandler SelectedItemChanged;

        /// <summary>
        /// The single vertical layout used as the scroll view's content; root node views become its
        /// rows.
        /// </summary>
        private readonly StackLayout _StackLayout = new StackLayout { Orientation = StackOrientation.Vertical };

        public TreeView()
        {
            Content = _StackLayout;
        }

        public ObservableCollection<LocationTreeItem> ItemsSource
        {
            get { return (ObservableCollection<LocationTreeItem>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        public ObservableCollection<object> CheckedItems
        {
            get { return (ObservableCollection<object>)GetValue(CheckedItemsProperty); }
            set { SetValue(CheckedItemsProperty, value); }
        }


        private static LocationTreeItem GetLocationTreeItem(xTreeViewNode node)
        {
            var L = new LocationTreeItem()
            {
                NODE_DES = node.Text,
                NODE_PATH = node.PATH,
                NODE_ID = node.ID,
            };
            foreach (xTreeViewNode item in node.Children)
                L.ChildLocations.Add(GetLocationTreeItem(item));
            return L;
        }
        /// <summary>
        /// Builds a node for one location and, recursively, one for each child location, so an item
        /// with two children yields a node with two child nodes. Every node starts expanded, its
        /// box state is read from CheckedItems once, at creation, and the expand button template
        /// binds a new ExpandButtonContent to this node.
        /// </summary>
        static xTreeViewNode CreateTreeViewNode(LocationTreeItem locationnode, IList<object> CheckedItems)
        {
            
            SfCheckBox chk = new SfCheckBox()
            {
                Text = locationnode.NODE_DES,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                UncheckedColor = Color.FromHex("0083a9"),
                CheckedColor = Color.FromHex("0083a9"),  
                IsChecked = CheckedItems.Contains(locationnode),                
            };
            var CONTENT = new xTreeViewNode
            {
                Content = new StackLayout { Children = { chk }, Orientation = StackOrientation.Horizontal },
                IsExpanded = true,
                Text = locationnode.NODE_DES,
                ID = locationnode.NODE_ID,
                PATH = locationnode.NODE_PATH,
                CHK=chk,      
                LOCATION=locationnode,
            };
            // One static handler serves every checkbox; it finds the owning tree from the sender.
            chk.StateChanged += Chk_StateChanged;

            CONTENT.ExpandButtonTemplate = new DataTemplate(() => {                 
                return new ExpandButtonContent { BindingContext = CONTENT };
            });
            
            foreach (LocationTreeItem item in locationnode.ChildLocations)
            {
                CONTENT.Children.Add(CreateTreeViewNode(item, CheckedItems));
            }
            return CONTENT;
        }
 
        /// <summary>
        /// Works from the checkbox alone: it climbs the Parent chain to the nearest enclosing
        /// TreeView, then searches RootNodes depth-first for the node whose CHK is that checkbox.
        /// It therefore needs the box to sit inside a TreeView, and its node to be reachable from
        /// RootNodes, when the state changes.
        /// </summary>
        private static void Chk_StateChanged(object sender, StateChangedEventArgs e)
        {
            xTreeViewNode findNodeWith(IList<xTreeViewNode> nodes, SfCheckBox chk)
            {
                foreach(var n in nodes)
                {
                    if (n.CHK == chk) return n;
                    var R = findNodeWith(n.Children, chk);
                    if (R != null) return R;
                }
                return null;
            }
            var cv = sender as View;
            TreeView thiss = null;
            while (cv != null)
            {
                cv = cv.Parent as View;
                if (cv is TreeView)
                {
                    thiss = cv as TreeView;
                    break;
                }
            }
            var NODE = findNodeWith(thiss.RootNodes, sender as SfCheckBox);
            // A checked location is added when unlisted; an unchecked one is removed.
            if (NODE.CHK.IsChecked.Value && !thiss.CheckedItems.Contains(NODE.LOCATION))
                thiss.CheckedItems.Add(NODE.LOCATION);
            else if(!NODE.CHK.IsChecked.Value)
                thiss.CheckedItems.Remove(NODE.LOCATION);
            // Selection moves only while IsWorking is false.
            if (!thiss.IsWorking)
                thiss.SelectedItem = NODE;
        }
        IList<xTreeViewNode> _RootNodes = new ObservableCollection<xTreeViewNode>();
        public IList<xTreeViewNode> RootNodes
        {
            get
            {
                return _RootNodes;
            }
            // Each assigned collection that raises change events gets a handler that re-renders on
            // every later change. A non-empty value is rendered at once as a reset, which adds
            // only nodes that are not already rows; an empty value clears all rows.
            set
            {
                _RootNodes = value;
                if (value is INotifyCollectionChanged collection)
                {
                    collection.CollectionChanged += (s, e) =>
                    {
                        RenderNodes(_RootNodes, _StackLayout, e ,null);
                    };
                }

                if(_RootNodes.Any())
                    RenderNodes(_RootNodes, _StackLayout, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset), null);
                else
                    _StackLayout.Children.Clear();
            }
        }

        void RemoveSelectionRecursive(IEnumerable<xTreeViewNode> nodes)
        {
            foreach (var node in nodes)
            {
                if (node != SelectedItem)
                    node.IsSelected = false;

                RemoveSelectionRecursive(node.Children);
            }
        }

        /// <summary>
        /// Adds each node not yet a child of the layout, in list order, and sets the parent node on
        /// every item, including those already present.
        /// </summary>
        static void AddItems(IEnumerable<xTreeViewNode> childTreeViewItems, StackLayout parent,
            xTreeViewNode parentTreeViewItem)
        {
            foreach (var item in childTreeViewItems)
            {
                if (!parent.Children.Contains(item))
                    parent.Children.Add(item);
                item.ParentTreeViewItem = parentTreeViewItem;
            }
        }

        internal void ChildSelected(xTreeViewNode child)
        {
  

        }

        /// <summary>
        /// Shared by the RootNodes setter, its change handler and ReRender; for example, a reset
        /// over nodes A and B when A is already a row adds only B.
        /// </summary>
        internal static void RenderNodes(IEnumerable<xTreeViewNode> childTreeViewItems, StackLayout parent,
          NotifyCollectionChangedEventArgs e, xTreeViewNode parentTreeViewItem)
        {
   

            // A Remove takes the removed rows away; any other action than Add re-walks the full
            // list.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Cast expects OldItems to hold xTreeViewNode objects, as it does for changes
                // raised by RootNodes.
                foreach (var item in e.OldItems.Cast<xTreeViewNode>())
                    parent.Children.Remove(item);
            }
            else if (e.Action != NotifyCollectionChangedAction.Add)
            {
                AddItems(childTreeViewItems, parent, parentTreeViewItem);
            }
            else
            {
                AddItems(e.NewItems.Cast<xTreeViewNode>(), parent, parentTreeViewItem);
            }
        }
        /// <summary>
        /// Runs a reset pass over RootNodes, adding any root node missing from the layout without
        /// removing rows.
        /// </summary>
        public void ReRender()
        {
            RenderNodes(_RootNodes, _StackLayout, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset), null);
        }
        /// <summary>
        /// When true, box changes still update CheckedItems but leave SelectedItem and its event
        /// alone.
        /// </summary>
        public bool IsWorking = false;
    }

    /// <summary>
    /// Draws the expand glyph for the node it is bound to: a leaf without ShowExpandButtonIfEmpty
    /// gets a blank 16 by 16 image, and any other node gets an open or collapsed glyph chosen from
    /// IsExpanded at the moment of binding.
    /// </summary>
    public class ExpandButtonContent : ContentView
    {
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var node = BindingContext as xTreeViewNode;
            // A null child list and an empty one both count as no children.
            var hasnochildrens = node.Children == null || node.Children.Count == 0;
            if (hasnochildrens && !node.ShowExpandButtonIfEmpty)
            {
                Content = new ResourceImage
                {
                    Resource = hasnochildrens? "Blank.png" : "",
                    HeightRequest = 16,
                    WidthRequest = 16,
                };
            }
            else
            {
                Content = new ResourceImage
                {
                    Resource = node.IsExpanded ? "OpenGlyph.png" : "CollpsedGlyph.png",
                    HeightRequest = 16,
                    WidthRequest = 16,
                };
            }
           
        }
    }
}
