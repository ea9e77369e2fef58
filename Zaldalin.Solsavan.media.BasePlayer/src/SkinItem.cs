/*
 * Holds one skin entry as a mutable record of a name, a URI and a default flag, with no checks on
 * any value.
 */
namespace Zaldalin.Solsavan.media.BasePlayer
{
    public class SkinItem
    {
        private bool isDefault;

        private string name;

        /// <summary>
        /// Stays null until Url is set, and the setter also accepts null.
        /// </summary>
        private System.Uri url;

        public bool IsDefault
        {
            get => isDefault;
            set => isDefault = value;
        }

        public string Name
        {
            get => name;
            set => name = value;
        }

        public System.Uri Url
        {
            get => url;
            set => url = value;
        }
    }
}
