/*
 * Holds privacy page data. Because of [DataContract], data-contract serializers read only
 * response, the single [DataMember], and leave SourceWebView, AccepetPravacy and the label out.
 */
using System;
using Xamarin.Forms;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace BriroVan.Models
{
    [DataContract]
    public class PrivacyItem
    {
        [DataMember]
        public Response response { get; set; }

        public HtmlWebViewSource SourceWebView { get; set; }

        public String AccepetPravacy { get; set; }

        public class Response
        {
            public String WebViewSource { get; set; }
        }

        // Record di custom parameter per traduzione testi MULTILANGUAGE
        public string PRIVACY_BUTTON_ACCEPT_LABEL { get; set; }

    }
}
