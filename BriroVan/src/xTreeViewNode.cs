/*
 * A tree node built from plain layouts: a row with an expand button and the node's content, above
 * an indented child area. That area's visibility is the node's expanded state. Any change to the
 * node's own Children list is passed, with that area, to TreeView.RenderNodes, so the tree is
 * built by editing Children.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using BriroVan.Models;

namespace BriroVan
{
    /// <summary>
    /// One node of TreeView: the expand button and Content on a row, the child nodes below it,
    /// shown while IsExpanded.
    /// </summary>
    public class xTreeViewNode : StackLayout
    {
        readonly ContentView expandButtonView = new ContentView();
        readonly ContentView contentView = new ContentView();
        /// <summary>
        /// Twenty units of left padding indent each level under its parent, and starting hidden
        /// means a new node is collapsed.
        /// </summary>
        readonly StackLayout childrenLayout = new StackLayout { Padding = new Thickness(20, 0, 0, 0), IsVisible = false };
        DataTemplate expandButtonTemplate;

        public xTreeViewNode()
        {
            base.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { expandButtonView, contentView } });
            base.Children.Add(childrenLayout);
            var children = new ObservableCollection<xTreeViewNode>();
            // The handler is attached before the list is exposed, so every change made through
            // Children reaches RenderNodes together with this node.
            children.CollectionChanged += (s, e) => TreeView.RenderNodes(Children, childrenLayout, e, this);
            Children = children;
        }

        public bool IsSelected { get; set; }

        public string Text { get; set; }

        public string ID { get; set; }

        public string PATH { get; set; }

        public SfCheckBox CHK { get; set; }

        public LocationTreeItem LOCATION { get; set; }

        public View Content
        {
            get { return contentView.Content; }
            set { contentView.Content = value; }
        }

        public bool IsExpanded
        {
            get { return childrenLayout.IsVisible; }
            set { childrenLayout.IsVisible = value; }
        }

        public DataTemplate ExpandButtonTemplate
        {
            get { return expandButtonTemplate; }
            set
            {
                expandButtonTemplate = value;
                // Each set builds a new button from the template; null, or a template whose
                // content is not a View, leaves the row with no button.
                expandButtonView.Content = value?.CreateContent() as View;
            }
        }

        public bool ShowExpandButtonIfEmpty { get; set; }

        public new IList<xTreeViewNode> Children { get; }

        public xTreeViewNode ParentTreeViewItem { get; set; }
    }
}
