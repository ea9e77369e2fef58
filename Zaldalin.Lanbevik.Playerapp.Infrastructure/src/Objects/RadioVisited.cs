/*
 * Holds one visited radio entry with the same three strings as FavouriteRadios, Title, Url and
 * ImageUrl, kept as its own type.
 */
using System;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects
{
    public class RadioVisited
    {
        #region Public Properties

        public String Title { get; set; }
        public String Url { get; set; }
        public String ImageUrl { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves all three properties null until they are set.
        /// </summary>
        public RadioVisited()
        {
        }

        /// <summary>
        /// Stores each argument unchanged in the matching property, without validation.
        /// </summary>
        public RadioVisited(string strTitle, string strUrl, string strImageUrl)
        {
            Title = strTitle;
            Url = strUrl;
            ImageUrl = strImageUrl;

        }

        #endregion
    }
}
