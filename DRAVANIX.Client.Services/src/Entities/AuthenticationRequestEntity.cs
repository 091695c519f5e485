namespace DRAVANIX.Client.Services.Entities
{
    using DRAVANIX.Client.Services.Helpers;
    using RestSharp;

    /// <summary>
    /// Authentication Request Entity
    /// </summary>
    public class AuthenticationRequestEntity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationRequestEntity"/> class.
        /// </summary>
        public AuthenticationRequestEntity()
        {
            // Optional request flags start as null, not false, so GetBooleanParam and
            // GetIntegerParam return null for them. The parameter is then left out of the request
            // instead of being sent as "0". RenewToken, Qtoken, UserName and EnryptedPassword are
            // not set here and also stay null until the caller fills them.
            ReturnQtoken = null;
            ForceToCheck = null;
            Service = null;
            RemoteIP = null;
            DeviceName = null;
            CheckPrivilege = null;
            // The plain text password stays null unless the caller sets it, apart from the
            // encrypted one. It is held only so the two-step prompt can be shown after a wrong
            // password.
            PlainTextPassword = null;
            // The verification code stays null until the user supplies one. A null code means no
            // code is passed for this attempt.
            Verify2StepString = null;
            // Unlike the other optional flags, this one starts as false rather than null. Passed
            // through GetBooleanParam it therefore gives "0", not null, so it is not skipped the
            // way the unset flags are.
            IsSecurityAnswer = false;
        }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>
        /// The name of the user.
        /// </value>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the encrypted password (RSA).
        /// </summary>
        /// <value>
        /// The enrypted password.
        /// </value>
        public string EnryptedPassword { get; set; }

        /// <summary>
        /// Gets or sets the plain text password.
        /// Only on Windows version to prompt 2 step dialog when input wrong password.
        /// </summary>
        /// <value>
        /// The plain text password.
        /// </value>
        public string PlainTextPassword { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [return qtoken].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [return qtoken]; otherwise, <c>false</c>.
        /// </value>
        public bool? ReturnQtoken { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [renew token].
        /// Only on iOS and Android
        /// </summary>
        /// <value>
        ///   <c>true</c> if [renew token]; otherwise, <c>false</c>.
        /// </value>
        public bool? RenewToken { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [force to check].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [force to check]; otherwise, <c>false</c>.
        /// </value>
        public bool? ForceToCheck { get; set; }

        /// <summary>
        /// Gets or sets the service.
        /// </summary>
        /// <value>
        /// The service.
        /// </value>
        public int? Service { get; set; }

        /// <summary>
        /// Gets or sets the remote ip.
        /// </summary>
        /// <value>
        /// The remote ip.
        /// </value>
        public string RemoteIP { get; set; }

        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        /// <value>
        /// The name of the device.
        /// </value>
        public string DeviceName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [check privilege].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [check privilege]; otherwise, <c>false</c>.
        /// </value>
        public bool? CheckPrivilege { get; set; }

        /// <summary>
        /// Gets or sets the verify2 step string.
        /// Only on iOS version to give 2 step verification code (6 digits).
        /// </summary>
        /// <value>
        /// The verify2 step string.
        /// </value>
        public string Verify2StepString { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is security answer.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is security answer; otherwise, <c>false</c>.
        /// </value>
        public bool? IsSecurityAnswer { get; set; }

        /// <summary>
        /// Gets or sets the qtoken.
        /// Only on iOS and Android
        /// </summary>
        /// <value>
        /// The qtoken.
        /// </value>
        public string Qtoken { get; set; }
    }
}
