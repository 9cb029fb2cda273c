/*
 * A Syncfusion popup that serves two modes, location selection and recurrence, and exposes
 * IsPopupLocation and IsPopupRecurse so bound content can tell which one is active. OpenPopup
 * resets Accepted, sets the mode flags, picks one or two buttons, refreshes the content and title,
 * then shows the popup. Accepted becomes true only when the custom accept command runs. With
 * IsSingleLocation on, checking a tree node unchecks every checked node outside that node's
 * ancestor chain, using the tree captured when it loads.
 */
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.XForms.TreeView;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using BriroVan.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace BriroVan.Views
{
    [XamlFilePath("Views\\PopupLayout.xaml")]
    public partial class PopupLayout : SfPopupLayout
    {
        public bool Accepted;
        SfTreeView locationtreeview;
        bool RecurseChkChanged;

        public PopupLayout()
        {
            InitializeComponent();

            // Size is read once from the main page's current dimensions, so an 800 by 400 page
            // gives 600 tall and 360 wide; later page resizes are not followed.
            this.PopupView.HeightRequest = App.Current.MainPage.Height * 0.75;
            this.PopupView.WidthRequest = App.Current.MainPage.Width * 0.9;
            var customCommand = new AcceptButtonCustomCommand();
            // Execute raises this event, so pressing accept flips Accepted, which OpenPopup resets
            // to false on every opening.
            customCommand.AcceptClicked += (sender, e) =>
            {
                Accepted = true;
            };

            this.PopupView.AcceptCommand = customCommand;

        }

        public string PopupTitle
        {
            get
            {
                if (IsPopupLocation)
                    return "Seleziona posizione";
                return "Ricorrenza";
            }
        }
        public void OpenPopup(PopupModes Mode, bool Readonly = false)
        {
            Accepted = false;
            // Exactly one flag ends up true: Location mode sets IsPopupLocation and clears
            // IsPopupRecurse, and every other mode does the reverse.
            IsPopupRecurse = !(IsPopupLocation=(Mode==PopupModes.Location));
            // Read-only opening shows a single button, and IsNotReadonly reads this choice back.
            this.PopupView.AppearanceMode= Readonly ? AppearanceMode.OneButton : AppearanceMode.TwoButton;
            this.PopupView.ContentTemplate.CreateContent(); //This will help to refresh the content of the popup view.
            // PopupTitle depends on IsPopupLocation, so the change is raised only after the mode
            // has been set.
            OnPropertyChanged("PopupTitle");
            Show();
        }

        void LocationTree_Loaded(object sender, TreeViewLoadedEventArgs e)
        {
            locationtreeview = sender as SfTreeView;
        }

        public bool IsPopupLocation
        {
            get; private set;
        }

        public bool IsNotReadonly
        {
            get
            {
                return this.PopupView.AppearanceMode == AppearanceMode.TwoButton;
            }
        }
        public bool IsSingleLocation { get; set; }

        void LocationTree_NodeChecked(object sender, NodeCheckedEventArgs e)
        {
            // locationtreeview stays null until the tree's Loaded event fires, so no unchecking
            // happens before then.
            if (IsSingleLocation && locationtreeview != null)
            {
                //When the IsSingleLocation is enabled,
                //we have to be unchecked another node except current node.
                if (e.Node.IsChecked == true)
                {
                    //Get all parent node from current node
                    var ParentNodeList = new List<Syncfusion.TreeView.Engine.TreeViewNode>();
                    var currentparent = e.Node;
                    // The list starts with the node itself and climbs to the root, so that node
                    // and its ancestors are left checked.
                    do
                    {
                        ParentNodeList.Add(currentparent);
                        currentparent = currentparent.ParentNode;
                    } while (currentparent != null);
                    //Now uncheck all other olders than current or currrent parent.
                    foreach (var node in locationtreeview.GetCheckedNodes())
                    {
                        if (!ParentNodeList.Contains(node))
                        {
                            node.IsChecked = false;
                        }
                    }
                }
            }
        }

        public bool IsPopupRecurse
        {
            get; private set;
        }

        public class AcceptButtonCustomCommand : ICommand
        {
            public event EventHandler CanExecuteChanged;
            public event EventHandler AcceptClicked;
            public bool CanExecute(object parameter)
            {
                return true;
            }
            public void Execute(object parameter)
            {
                AcceptClicked(parameter, EventArgs.Empty);
            }
        }
        public void chkRecursive_StateChanged(object sender, StateChangedEventArgs e)
        {
            // Reopens in recurse mode only when the box becomes checked and the current opening
            // hasn't been accepted; RecurseChkChanged marks this route, while Recurse_Tapped
            // clears it.
            if (e.IsChecked == true && !Accepted)
            {
                RecurseChkChanged = true;
                OpenPopup(PopupModes.Recurse);
            }
        }

        public void Recurse_Tapped(object sender, EventArgs e)
        {
            RecurseChkChanged = false;
            OpenPopup(PopupModes.Recurse);
        }
    }
}
