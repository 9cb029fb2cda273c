/*
 * Prepares the settings screen. It copies remember-login and version from App.Current, offers a
 * language list holding only Italian, and picks the entry matching the current app language or
 * else the first. It also copies profile fields into a new LoginItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Newtonsoft.Json;
using BriroVan.Services;
using BriroVan.Models;

namespace BriroVan.ViewModels
{
    public class SettingsItemViewModel : DorvaLinCommon.Models.BaseModel
    {
        LanguageModel selectedLanguage;
        public SettingsItem Item { get; set; }
        public IList<LanguageModel> Languages { get; set; }
        public LoginItem UserData { get; set; }
        public int IndexLanguage { get; set; }
        
        /// <summary>
        /// A different value writes its CODE straight to App.Current.AppLanguage before notifying.
        /// Assigning the same instance does nothing.
        /// </summary>
        public LanguageModel SelectedLanguage
        {
            get => selectedLanguage;
            set
            {
                if (selectedLanguage != value)
                {
                    selectedLanguage = value;
                    App.Current.AppLanguage = selectedLanguage.CODE;
                    OnPropertyChanged("SelectedLanguage");
                }
            }
        }
        public SettingsItemViewModel()
        {
            Title = "Impostazioni";

            this.Item= new SettingsItem();
            this.Item.RememberLogin = App.Current.RememberLogin;
            this.Item.AppVersion = App.Current.Version;

            Languages = new List<LanguageModel>();
            Languages.Add(new LanguageModel("it", "Italiano"));

            // SingleOrDefault throws if two entries share a code. With only "it" listed, any other
            // app language falls back to index 0.
            var defaultlang = Languages.Where(x => x.CODE == App.Current.AppLanguage).SingleOrDefault()
                   ?? Languages.First();
            // Only the index is set here; SelectedLanguage stays unset, so its setter does not run
            // during construction.
            IndexLanguage = Languages.IndexOf(defaultlang);

            UserData = new LoginItem()
            {
                COD_AZIENDA = App.Current.UserProfile.COD_AZIENDA,
                DES_AZIENDA = App.Current.UserProfile.DES_AZIENDA,
                CULTURECODE = App.Current.UserProfile.CULTURECODE,
                EMAIL = App.Current.UserProfile.EMAIL,
                RAG_SOC = App.Current.UserProfile.RAG_SOC,
                ORGANIZATION_UNIT = App.Current.UserProfile.ORGANIZATION_UNIT

            };

        }


    }
}
