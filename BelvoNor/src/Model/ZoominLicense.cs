using System;
using BelvoNor.LicenseService;
using BelvoNor.Oom;

namespace BelvoNor.Model
{
    /// <summary>
    /// The licence the server last granted. It is valid while its type is valid, its end date is
    /// ahead, and the server accepted the credentials, or, when the server cannot be reached, until
    /// the offline period after the last accepted check ends.
    /// </summary>
    public class ZoominLicense : ZoominModelObject
    {
        private LicenseType _type = LicenseType.Invalid;
        private DateTime _end = DateTime.MinValue;
        private bool _authenticated;
        private bool _valid;

        /// <summary>
        /// Raised with the new value whenever IsValid changes.
        /// </summary>
        public event Action<bool> OnLicenseValidityChanged;

        public DateTime EndDate
        {
            get { return _end; }
        }

        public DateTime OfflineLicenseEnd
        {
            get { return ZoominSettings.LastAcceptedLicenseTime + ZoominSettings.OfflineModeDuration; }
        }

        public bool Authenticated
        {
            get { return _authenticated; }
            set
            {
                _authenticated = value;
                RaisePropertyChanged(() => Authenticated);
                UpdateValidity();
            }
        }

        public bool IsValid
        {
            get { return _valid; }
        }

        public void Set(LicenseType type, DateTime end)
        {
            _type = type;
            _end = end;
            RaisePropertyChanged(() => EndDate);
            UpdateValidity();
        }

        private void UpdateValidity()
        {
            var now = DateTime.UtcNow;
            bool valid = _type.IsValid() && now < _end && (_authenticated || now < OfflineLicenseEnd);
            if (valid == _valid)
                return;

            _valid = valid;
            RaisePropertyChanged(() => IsValid);
            if (OnLicenseValidityChanged != null)
                OnLicenseValidityChanged(valid);
        }
    }
}
