/*
 * Contract for reading a startup XML document into player settings, authentication settings and
 * the initial playlist.
 */
namespace Zaldalin.Solsavan.media.BasePlayer
{
    using System.Collections.ObjectModel;
    using System.Xml.Linq;

    using Zaldalin.Solsavan.media.LicenseAcquirer;
    using Microsoft.SilverlightMediaFramework.Core.Media;

    public interface IStartupParamsParser
    {
        PlayerSettings ParsePlayerSettingsParams(XDocument e);

        AuthenticationSettings ParseAuthenticationSettingsParams(XDocument e);

        ObservableCollection<PlaylistItem> ParsePlayListParams(XDocument e);
    }
}
