/*
 * Pairs a language's display name with its culture code.
 */
namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects
{
    public class ApplicationLanguage
    {
        public string DisplayName { get; set; }                 
        public string CultureCode { get; set; }

        /// <summary>
        /// Lets callers fill the properties through setters; both stay null until set.
        /// </summary>
        public ApplicationLanguage() { }

        public ApplicationLanguage(string displayName, string cultureCode) 
        {
            this.DisplayName = displayName;
            this.CultureCode = cultureCode;
        }
    }
    
}
