/*
 * A generic server reply: isOK needs an empty error and response "OK", while isError looks only at
 * error.
 */
using System;

namespace BriroVan.Models
{
    public class GeneralResponse
    {
        public String response { get; set; }

        public String error { get; set; }

        public bool isOK {  get { return string.IsNullOrEmpty(error) && response == "OK"; } }
        public bool isError { get { return !string.IsNullOrEmpty(error); } }
    }

}
