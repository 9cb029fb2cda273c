using System.Net;

namespace BriroVan.Services
{
    /// <summary>
    /// Risultato della Chiamata Rest API
    /// </summary>
    public struct RestAPIResult
    {
        /// <summary>
        /// Callers branch on Status before reading Value. Value can hold the body even when the
        /// status is not OK.
        /// </summary>
        public HttpStatusCode Status;
        private string val;
        public string Value
        {
            get { return val; }
            set { val = value; }
        }
    }
}
