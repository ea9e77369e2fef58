/*
 * Holds one favourite radio as three public strings: a display title, a Url and an ImageUrl, all
 * settable after creation.
 */
using System;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects
{
    public class FavouriteRadios
    {
        #region Public Properties

        public String Title { get; set; }
        public String Url { get; set; }
        public String ImageUrl { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves Title, Url and ImageUrl null until they are set.
        /// </summary>
        public FavouriteRadios()
        {
        }

        /// <summary>
        /// Copies each argument into its matching property as given, with no null or format check.
        /// </summary>
        public FavouriteRadios(string strTitle, string strUrl, string strImageUrl)
        {
            Title = strTitle;
            Url = strUrl;
            ImageUrl = strImageUrl;
        }

        #endregion
    }
}
