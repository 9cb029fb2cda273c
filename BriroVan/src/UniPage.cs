/*
 * Manages one shared busy indicator for the whole app. SetGlobalControls places it in a page
 * layout. SetWait keeps a locked reference count, so nested waits show the indicator and disable
 * the top page once, and undo both only when the last wait ends. gc walks a layout tree to recolor
 * checkboxes.
 */
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TreeView;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Newtonsoft.Json;
using BriroVan.Models;
using Xamarin.Essentials;
namespace BriroVan
{
    public static class UniPage
    {
        private static ActivityIndicator ai;
        private static int count;
        private static object L;
        private static Page waitingPage;

        static UniPage()
        {
            ai = new ActivityIndicator() { StyleClass = new List<string> { "PleaseWait" } };
            count = 0;
            L = new object();
        }
        /// <summary>
        /// Only a StackLayout, or a ScrollView whose content is a StackLayout, receives the
        /// indicator; any other element is left as is.
        /// </summary>
        public static void SetGlobalControls(Element Content)
        {
             
            if (Content is StackLayout s)
                s.Children.Add(ai);
            else if (Content is ScrollView v && 
                v.Content is StackLayout ss)
                ss.Children.Add(ai);
        }
        /// <summary>
        /// Starting a wait adds 1 and acts when the count reaches 1; ending one subtracts 1 and
        /// acts at 0. Two starts then two ends give counts 1, 2, 1, 0, so the indicator appears at
        /// the first and hides at the last. Starts and ends must pair up, since an extra end drives
        /// the count below zero.
        /// </summary>
        public static void SetWait(bool wait)
        {
            int On, Off;
            if (wait) On = Off = 1;
            else
            {
                On = -1;
                Off = 0;
            }
            lock (L)
            {
                count += On; if (count == Off)
                {
                    ai.IsRunning = ai.IsVisible = wait;
                    // Only the top page of the navigation stack is disabled while waiting, so
                    // input is blocked there; the same page is enabled again when the wait ends.
                    var p = wait ? (waitingPage = App.Current.MainPage.Navigation.NavigationStack.LastOrDefault()) : waitingPage;
                    if(p!=null) p.IsEnabled = !wait;
                }
            }
        }
        public static bool IsWaiting { get { return ai.IsRunning; } }
        /// <summary>
        /// Recursively sets the checked color of each SfCheckBox under a layout, walking a copy of
        /// each child list; SfTreeView subtrees are not entered, and any exception ends the walk
        /// silently.
        /// </summary>
        internal static void gc(Element E)
        {
            try
            {
                if (E is SfCheckBox chk)
                    chk.CheckedColor = Color.Blue;
                else if (E is SfTreeView)
                { }
                else if (E is Layout v)
                    foreach (var item in v.Children.ToList())
                        gc(item);

            }
            catch (Exception)
            {
            }
        }
    }
}
