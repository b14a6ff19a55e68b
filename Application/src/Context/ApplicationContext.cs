/*
 * Holds the signed-in user's session state in one process-wide instance built by the static
 * constructor, and raises PropertyChanged so bound views refresh when the masks, MFA type, user
 * info, phone or remember-me flags or connection target change. Not every property notifies:
 * UserId, UserName, Password, UserRole and the trusted-device and sign-in options are plain.
 * Setting UserInfo also notifies IsAzureUser and IsOnPremiseUser, since both are computed from
 * UserInfo.DomainOrigin. ApplicationRole needs UserInfo to be set first. Flush clears the identity
 * fields and user info and leaves the rest in place.
 */
using System;
using System.Security;
using Application.Dto;
using Domain;
using Common.Enums;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using FenleLio.WindowsConnector.Application;
using FenleLio.WindowsConnector.Application.Helpers;

namespace Application.Context
{
    public class ApplicationContext : INotifyPropertyChanged
    {
		private IRemoteResource _connectingRemoteResource;
		private string _emailMask;
		private bool _isPhoneSetup;
		private bool _isRememberMeEnabled;
		private MfaType _mfaType;
        /// <summary>
        /// Kept in the SecureString form made by ToSecureString, and turned back into a plain
        /// string only when the Password property is read.
        /// </summary>
        private SecureString _password;
        private string _phonaMask;
		private string _userName;
        private UserInfoDto _userInfo;

        /// <summary>
        /// Runs once, before Instance is first read, so every caller shares the same object.
        /// </summary>
        static ApplicationContext()
		{
			Instance = new ApplicationContext();
		}

		/// <summary>
		/// Get-only, so the shared instance is never replaced; Flush is how its state gets reset.
		/// </summary>
		public static ApplicationContext Instance { get; }

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Unlike IsPhoneSetup below, this setter notifies on every assignment, even when the value
		/// is unchanged; MfaType and PhoneMask behave the same way.
		/// </summary>
		public string EmailMask
		{
			get
			{
				return _emailMask;
			}
			set
			{
				_emailMask = value;
				RaisePropertyChanged(nameof(EmailMask));
			}
		}

		public MfaType MfaType
		{
			get
			{
				return _mfaType;
			}
			set
			{
				_mfaType = value;
				RaisePropertyChanged(nameof(MfaType));
			}
		}
        public Guid UserId { get; set; }
        /// <summary>
        /// Reading never yields null: an unset or flushed name comes back as an empty string.
        /// </summary>
        public string UserName { get => _userName ?? string.Empty; set => _userName = value; }
        /// <summary>
        /// Assigning null clears the stored value, because the null-conditional skips conversion,
        /// and reading an unset or flushed password gives an empty string. Each read converts the
        /// stored form back to plain text.
        /// </summary>
        public string Password { get => _password?.ToInsecureString() ?? string.Empty; set => _password = value?.ToSecureString(); }
        public string PhoneMask
        {
            get
            {
                return _phonaMask;
            }
            set
            {
                _phonaMask = value;
                RaisePropertyChanged(nameof(PhoneMask));
            }
        }
        /// <summary>
        /// Set apart from UserInfo; GetApplicationRole reads this value, not UserInfo.Roles.
        /// </summary>
        public Roles UserRole { get; set; }
		/// <summary>
		/// Indicates user whether has suitable machines for mapping in MSP
		/// !!! Do not reset this value until app restart !!!
		/// </summary>
		public bool UserHasMspMachines { get; set; } = true;
		public UserInfoDto UserInfo
		{
			get
			{
				return _userInfo;
			}
			set
			{
				_userInfo = value;
				RaisePropertyChanged(nameof(UserInfo));
				RaisePropertyChanged(nameof(IsAzureUser));
				RaisePropertyChanged(nameof(IsOnPremiseUser));
			}
		}

		public bool IsAzureUser
		{
			get
			{
				// False while UserInfo is null, as before sign-in or after Flush; otherwise
				// RolesHelper decides from the domain origin.
				return UserInfo == null ? false : RolesHelper.IsAzureUser(UserInfo.DomainOrigin);
			}
		}

		public bool IsOnPremiseUser
		{
			get
			{
				return UserInfo == null ? false : RolesHelper.IsOnPremiseUser(UserInfo.DomainOrigin);
			}
		}

		public bool IsPhoneSetup
		{
			get
			{
				return _isPhoneSetup;
			}

			set
			{
				// Notifies only on a real change, so reassigning the current value raises nothing;
				// IsRememberMeEnabled follows the same rule.
				if (_isPhoneSetup != value)
				{
					_isPhoneSetup = value;
					RaisePropertyChanged(nameof(IsPhoneSetup));
				}
			}
		}

		public bool IsRememberMeEnabled
        {
            get
            {
                return _isRememberMeEnabled;
            }

            set
            {
                if (_isRememberMeEnabled != value)
                {
                    _isRememberMeEnabled = value;
                    RaisePropertyChanged(nameof(IsRememberMeEnabled));
                }
            }
        }

        /// <summary>
        /// Writable only inside this assembly; CanHaveTrustedDevice below works the same way.
        /// </summary>
        public string TrustedDeviceId { get; internal set; }

		public IRemoteResource ConnectingRemoteResource
		{
			get
			{
				return _connectingRemoteResource;
			}

			set
			{
				// Compared by reference, so a different object describing the same resource still
				// counts as a change.
				if (_connectingRemoteResource != value)
				{
					_connectingRemoteResource = value;
					RaisePropertyChanged(nameof(ConnectingRemoteResource));
				}
			}
		}

        public bool CanHaveTrustedDevice { get; internal set; }
        public int TrustedDeviceExpirationDays { get; set; }
        public bool IsAzureAdStaySignedInEnabled { get; set; }
        public bool IsResetMfaAvailable { get; set; }

        /// <summary>
        /// Recomputed on every read. It throws NullReferenceException while UserInfo is null, for
        /// example after Flush. Example: UserRole mspadmin with SpApplicationWasApproved false
        /// gives CorpAdmin.
        /// </summary>
        public ApplicationRoles ApplicationRole => GetApplicationRole(UserRole, UserInfo.SpApplicationWasApproved, UserInfo.CanHaveCustomerElements);

        /// <summary>
        /// mspadmin and SpTechAdmin map to SpAdmin and SpTechAdmin when the application was
        /// approved, and to CorpAdmin and CorpTechAdmin when it was not. The not-activated,
        /// customer and personal roles map one to one, whatever the two flags say.
        /// </summary>
        private ApplicationRoles GetApplicationRole(Roles userRole, bool spApplicationWasApproved, bool canHaveCustomerElements)
        {
            // Cases are tried in order, and the guards matter. For msptechnician, an
            // unapproved application gives CorpTechUser before canHaveCustomerElements is checked.
            // An approved one with customer elements gives TechAdmin, and without them SpTechUser.
            // A value matching no single case, such as two roles combined, reaches default and
            // throws.
            switch (userRole)
            {
                case Roles.mspadmin when !spApplicationWasApproved:
                    return ApplicationRoles.CorpAdmin;

                case Roles.mspadmin when spApplicationWasApproved:
                    return ApplicationRoles.SpAdmin;

                case Roles.SpTechAdmin when spApplicationWasApproved:
                    return ApplicationRoles.SpTechAdmin;

                case Roles.SpTechAdmin when !spApplicationWasApproved:
                    return ApplicationRoles.CorpTechAdmin;

                case Roles.msptechnician when !spApplicationWasApproved:
                    return ApplicationRoles.CorpTechUser;

                case Roles.msptechnician when canHaveCustomerElements:
                    return ApplicationRoles.TechAdmin;

                case Roles.msptechnician when !canHaveCustomerElements:
                    return ApplicationRoles.SpTechUser;

                case Roles.spadminnotactivated:
                    return ApplicationRoles.SpAdminNotActivated;

                case Roles.CustomerAdmin:
                    return ApplicationRoles.CustomerAdmin;

                case Roles.CustomerUser:
                    return ApplicationRoles.CustomerUser;

                case Roles.PersonalUser:
                    return ApplicationRoles.PersonalUser;

                case Roles.FreePersonalUser:
                    return ApplicationRoles.FreePersonalUser;

                default:
                    throw new Exception("Can't convert to application role");
            }
        }

        /// <summary>
        /// Name and password are cleared through their backing fields, so nothing is raised for
        /// them. UserInfo goes through its setter, so views see UserInfo, IsAzureUser and
        /// IsOnPremiseUser change. Masks, MFA type, UserRole, the flags and
        /// ConnectingRemoteResource keep their values.
        /// </summary>
        public void Flush()
        {
            _userName = null;
            _password = null;
            UserId = Guid.Empty;
            UserInfo = null;
        }

        /// <summary>
        /// CallerMemberName fills in the name only when the argument is omitted; each caller here
        /// passes nameof explicitly.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
