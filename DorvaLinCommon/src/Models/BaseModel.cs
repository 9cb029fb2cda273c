/*
 * Base for bindable models. SetProperty stores a new value only when it differs, runs an optional
 * callback and then raises PropertyChanged. Busy, title and user state are kept out of
 * data-contract serialization.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using System.Runtime.Serialization;
using System.Net.Http;
using System.Net.Http.Headers;

namespace DorvaLinCommon.Models
{
    public class BaseModel : INotifyPropertyChanged
    {
        bool isBusy;
        string title = string.Empty;

        /// <summary>
        /// Page passed in through the constructor for subclasses; it stays null when the
        /// parameterless constructor is used.
        /// </summary>
        protected Page page;

        public BaseModel() { }
        public BaseModel(Xamarin.Forms.Page page)
        {
            this.page = page;
        }

        [IgnoreDataMember]
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        [IgnoreDataMember]
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        [IgnoreDataMember]
        public string CurrentUser { get; set; }

        /// <summary>
        /// Returns false and raises no event when the value is equal under the default comparer.
        /// The onChanged callback runs before PropertyChanged is raised.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged([CallerMemberName]string propertyName="") 
        {
            // The handler is read once into a local, so the null check and the call use the same
            // delegate.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
