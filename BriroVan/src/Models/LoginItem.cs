/*
 * Serves both as the login form model and as the login reply. Email, Password and RememberLogin
 * raise a change notification on every set, even when the value is unchanged, and are kept out of
 * serialization. Apart from HttpSpbLogo and the screen labels, the other properties, covering the
 * token, the user and company profile and OPTIONS, take part in serialization.
 */
using System;

using DorvaLinCommon.Models;
using System.Runtime.Serialization;

namespace BriroVan.Models
{
    public class LoginItem : BaseModel
    {
        // credenziali per login

        string email;
        /// <summary>
        /// This is separate from the serialized EMAIL below, so the form value here never goes
        /// through serialization.
        /// </summary>
        [IgnoreDataMember]
        public String Email { get { return email; } set { email = value; OnPropertyChanged(); } }
        string password;
        [IgnoreDataMember]
        public String Password { get { return password; } set { password = value; OnPropertyChanged(); } }



        // raccoglie il token della sessione di login
        public String access_token { get; set; }
        public String token_type { get; set; }
        public int expires_in { get; set; }
        
        // dati richiesti dalla app
        public String USER { get; set; }
        public String EMAIL { get; set; }
        public String RAG_SOC { get; set; }
        public String COD_AZIENDA { get; set; }
        public String DES_AZIENDA { get; set; }
        public String PROFILO { get; set; }
        public String PRIVACY_FLG { get; set; }
        public string CULTURECODE { get; set; }
        public string TIMEZONE_NAME { get; set; }

        public string ORGANIZATION_UNIT { get; set; }
        [IgnoreDataMember]
        public string HttpSpbLogo { get; set; }

        bool rememberlogin;
        [IgnoreDataMember]
        public bool RememberLogin { get { return rememberlogin; } set { rememberlogin = value; OnPropertyChanged(); } }

        /// <summary>
        /// System options as SystemData, which carries the beacon UUID.
        /// </summary>
        public SystemData OPTIONS { get; set; }

        // property di custom data
        [IgnoreDataMember]
        public string LOGIN_FIELD_EMAIL_PLACEHOLDER     { get; set; }
        [IgnoreDataMember]
        public string LOGIN_FIELD_PASSWORD_PLACEHOLDER  { get; set; }
        [IgnoreDataMember]
        public string LOGIN_REMEMBER_LABEL              { get; set; }
        [IgnoreDataMember]
        public string LOGIN_BUTTON_LOGIN_LABEL          { get; set; }

    }
}
