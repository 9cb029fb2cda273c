/*
 * Holds a language code with its display description, both filled by the constructor.
 */
using System;

namespace BriroVan.Models
{
    public class LanguageModel
    {
        public String CODE { get; set; }
        public String DESC { get; set; }

        public LanguageModel(string CODE, string DESC)
        {
            this.CODE = CODE;
            this.DESC = DESC;
        }
    }
}
