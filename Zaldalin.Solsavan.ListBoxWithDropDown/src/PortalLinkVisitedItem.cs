/*
 * Holds one portal link for the list control: its title, address, normal and hover image
 * addresses, its LinkType, and whether it is currently highlighted. Each property setter raises
 * PropertyChanged with the property's name only when the value actually changes. This lets bound
 * templates follow updates, such as the control toggling IsSelected when it highlights a link,
 * without redundant notifications.
 */
namespace Zaldalin.Solsavan.ListBoxWithDropDown
{
    using System;
    using System.ComponentModel;
    using static Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects.InitializationParameters;
    using System.Runtime.CompilerServices;

    public class PortalLinkVisitedItem : INotifyPropertyChanged
    {
        private string _title;
        private string _url;
        private string _imageUrl;
        private string _imageHoverUrl;
        private bool _isSelected;
        private LinkType _type;

        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        public string Url
        {
            get { return _url; }
            set
            {
                if (_url != value)
                {
                    _url = value;
                    OnPropertyChanged("Url");
                }
            }
        }

        public string ImageUrl
        {
            get { return _imageUrl; }
            set
            {
                if (_imageUrl != value)
                {
                    _imageUrl = value;
                    OnPropertyChanged("ImageUrl");
                }
            }
        }

        public string ImageHoverUrl
        {
            get { return _imageHoverUrl; }
            set
            {
                if (_imageHoverUrl != value)
                {
                    _imageHoverUrl = value;
                    OnPropertyChanged("ImageHoverUrl");
                }
            }
        }

        /// <summary>
        /// Written by the control when it highlights links; links of the chosen type get true and
        /// all others in the lists get false.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// The control matches links by this value, not by reference or Url, and it treats a
        /// Subscription request as Video.
        /// </summary>
        public LinkType Type
        {
            get { return _type; }
            set
            {
                if (_type != value)
                {
                    _type = value;
                    OnPropertyChanged("Type");
                }
            }
        }

        /// <summary>
        /// Leaves every string null, IsSelected false and Type at default(LinkType).
        /// </summary>
        public PortalLinkVisitedItem()
        {
        }

        /// <summary>
        /// Image addresses stay null and Type keeps default(LinkType).
        /// </summary>
        public PortalLinkVisitedItem(string title, string url)
        {
            Title = title;
            Url = url;
        }

        /// <summary>
        /// When omitted, Type is LinkType.Default and IsSelected is false; values go through the
        /// properties, so an override of OnPropertyChanged sees each one that differs from the
        /// field's default.
        /// </summary>
        public PortalLinkVisitedItem(string title, string url, string imageUrl, string imageHoverUrl, LinkType type = LinkType.Default, bool isSelected = false)
        {
            Title = title;
            Url = url;
            ImageUrl = imageUrl;
            IsSelected = isSelected;
            ImageHoverUrl = imageHoverUrl;
            Type = type;
        }

#region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Derived items may override this to observe every property change.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

#endregion
    }
}
