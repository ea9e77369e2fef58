/*
 * Names the states a license acquisition can report.
 */
namespace Zaldalin.Solsavan.media.LicenseAcquirer {
    public enum LicenseAcquisitionStates {
        /// <summary>
        /// Numbered from zero, so an unset value reads as Acquired.
        /// </summary>
        Acquired,
        Failed,
        Hidden,
        Pending,
        Started,
        Unencrypted,
        Unknown,
        Ended
    };
}
