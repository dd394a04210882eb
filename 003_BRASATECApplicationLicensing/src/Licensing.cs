using Prism.Events;
using SawtoothOpenId;
using SawtoothOpenId.Desktop;
using SawtoothOpenId.Desktop.ClientApi;
using SawtoothOpenId.Desktop.DataPersistence;
using SawtoothOpenId.Desktop.Models;
using SawtoothOpenId.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace BRASATEC.Desktop.Licensing.LicenseManager
{
    /// <summary>
    /// Handles activity for licensing.
    /// </summary>
    public class Licensing : ILicensing
    {
        /// <summary>
        /// Built at type load from the suffix below; the suffix promises the software will close,
        /// so callers that publish this are expected to close it.
        /// </summary>
        public static readonly string CannotReachLicenseApiMessage = 
            $"Unable to reach http://licenseapi.vendor.example to validate your licenses. " +
            $"{ConnectivityMessageSuffix}";
        public static readonly string CannotReachAccountMessage = 
            $"Unable to reach http://account.vendor.example to sign in. " +
            $"{ConnectivityMessageSuffix}";

        // These are the keys used to persist the information on disk.  Only available internally.
        private const string PersistUserInfoKey = "sawtoothaccountuser";
        private const string PersistLicenseInfoKey = "userlicenses";
        private const string PersistDeviceIdKey = "device";
        private const string SawtoothAccountClientFolderName = "SawtoothAccountClient";
        /// <summary>
        /// Shared by both connectivity messages; changing it changes what the user is told in both.
        /// </summary>
        private const string ConnectivityMessageSuffix = 
            "Make sure you are connected to the internet and your firewall is not blocking this site. See http://vendor.example/1655 for more information.\n\nThe software will now close.";

        #region Data Members
        private IPrincipal notsignedinprincipal;
        private ClaimsPrincipal signedinprincipal;
        private IPersistData persistdata;
        private OICDesktopClient desktopclient;
        private string deviceid;
        /// <summary>
        /// True while a sign-in is running or disk is being written, so the file watcher does not
        /// reload the claims we are writing ourselves.
        /// </summary>
        private bool usersigninevent = false;
        private bool usersignoutevent = false;
        private FileSystemWatcher monitor;
        private CultureInfo locale;
        #endregion Data Members
        #region Events

        /// <summary>
        /// This is our single aggregate event holder.
        /// </summary>
        public IEventAggregator Events
        {
            get;
        } = new EventAggregator();

        #endregion Events


        public Licensing(CultureInfo locale = null)
        {
            // Falls back to the invariant culture when none is given, so expiration text is never
            // formatted with a null locale.
            this.locale = locale ?? CultureInfo.InvariantCulture;
            Locale = this.locale;
            // The thread's principal before sign-in; every sign-out and failed load goes back to a
            // wrapper around it.
            notsignedinprincipal = Thread.CurrentPrincipal;
            signedinprincipal = new ClaimsPrincipal(notsignedinprincipal);
            persistdata = new PersistEncryptedJson(new DpApiDataProtector(), SawtoothAccountClientFolderName);
            desktopclient = new OICDesktopClient();

            // A stored user entry that cannot be read or parsed throws here; the user and license
            // entries are then deleted together so no licenses stay behind without a user.
            try
            {
                GetUserInfoFromDisk(); // read the userinfo in if it exists.
            }
            catch (Exception)
            {
                this.signedinprincipal = new ClaimsPrincipal(notsignedinprincipal);
                persistdata.Delete(PersistUserInfoKey);
                persistdata.Delete(PersistLicenseInfoKey);
            }

            // The device id is kept across runs; a new one is made only when none exists or
            // reading it fails, and a failed read overwrites the stored value.
            try
            {
                if (persistdata.Exists(PersistDeviceIdKey))
                {
                    deviceid = persistdata.Retrieve<string>(PersistDeviceIdKey);
                }
                else
                {
                    deviceid = Guid.NewGuid().ToString();
                    persistdata.Store(PersistDeviceIdKey, deviceid);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{DateTime.Now} - There was a problem finding or creating a device id. Message - {ex.Message}");
                deviceid = Guid.NewGuid().ToString();
                persistdata.Store(PersistDeviceIdKey, deviceid);
            }

            // Watches the storage folder so that a sign-in written by another process is picked up
            // here as well.
            monitor = new FileSystemWatcher(persistdata.BasePath);
            monitor.Changed += (o, e) =>
            {
                // Only changes to the user entry matter; license entry changes are read again on
                // the next license request.
                if (e.Name == PersistUserInfoKey)
                {
                    if (!usersigninevent)
                        GetUserInfoFromDisk();
                }
            };
            monitor.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Does nothing when no user entry exists, leaving the current principal as it is.
        /// </summary>
        private void GetUserInfoFromDisk()
        {
            if (persistdata.Exists(PersistUserInfoKey))
            {
                var claims = persistdata.Retrieve<IEnumerable<Tuple<string, string>>>(PersistUserInfoKey).ToClaims();
                CreatePrincipal(claims);
            }
        }

        /// <summary>
        /// This function is called prior to the signing out - allowing signing out of Account to be controlledey the app - i.e. give it veto power
        /// </summary>
        /// <value>The function that veto powers the ability to sign out.</value>
        public Func<bool> UserSigningOut { get; set; }//app goes first, then licensing does.

        #region ILicensing


        /// <summary>
        /// Obtain the user's name.
        /// </summary>
        public string UserName
        {
            get
            {
                return this.signedinprincipal.Identity.Name;
            }
        }

        /// <summary>
        /// Obtain the user's contactid.
        /// </summary>
        public string ContactId
        {
            get
            {
                return signedinprincipal.GetContactId();
            }
        }

        /// <summary>
        /// Exposes the date that the Sign In expires where the user will have to sign in again.
        /// </summary>
        public DateTime? SignInExpiration
        {
            get
            {
                return signedinprincipal.GetRefreshTokenExpiresAt();
            }
        }

        /// <summary>
        /// Keeps track of whether or not the user info entry exists.
        /// </summary>
        private bool UserInfoKeyExists
        {
            get
            {
                return persistdata.Exists(PersistUserInfoKey);
            }
        }

        /// <summary>
        /// Keeps track of whether or not the expiration date is still valid to return a true at the IsUserSignedIn calls.
        /// </summary>
        private bool SignInExpirationValid
        {
            get
            {
                // Compared against UTC, while license expiry in SawtoothLicenseInfo uses local
                // time; a missing expiration counts as not signed in.
                return SignInExpiration != null && DateTime.UtcNow <= SignInExpiration;
            }
        }

        /// <summary>
        /// Determines whether the user is signed in or not based on whether or not the user info entry exists and whether
        /// the expiration date is still in effect.
        /// </summary>
        public bool IsUserSignedIn
        {
            get
            {
                // Both the stored entry and an unexpired refresh token are needed; a principal
                // loaded in memory is not enough on its own.
                return UserInfoKeyExists &&
                    SignInExpirationValid;
            }
        }

        /// <summary>
        /// The locale established in this object.
        /// </summary>
        public CultureInfo Locale
        {
            get;
            private set;
        }

        /// <summary>
        /// Attempts to sign the user in using the opened browser window so the user can login through Sawtooth Account.
        /// </summary>
        /// <param name="parentwindow"></param>
        /// <returns></returns>
        public async Task SignIn(object parentwindow)
        {
            try
            {
                // Set before anything else so the watcher ignores disk changes during the whole
                // sign-in; the finally block always clears it.
                usersigninevent = true;

                // With no connection only an error event is published and no window is opened.
                if (!InternetServices.IsAccountWebsiteAvailable)
                {
                    Trace.WriteLine($"{DateTime.Now} Licensing error event called due to no connection to account.");
                    Events.GetEvent<LicensingErrorEvent>().Publish(CannotReachAccountMessage);
                    return;
                }

                // Create the nonces for the open id connect calls.
                string state = NonceGenerator.Generate(36);
                string nounce = NonceGenerator.Generate(36);

                // Open up the browser for sign in. This call doesn't return until the user either closes the browser or
                // completes the sign in process and has been redirected back to us.
                Trace.WriteLine($"{DateTime.Now} Creating code flow.");
                // A null result means the browser was closed before sign-in finished, which is
                // reported as a window closed event and not as an error.
                var result = desktopclient.CreateCodeFlow(state, nounce, parentwindow);

                if (result != null)
                {
                    // the user actually completed the sign in process and not just closed the browser window
                    // so we'll attempt to authenticate them.
                    try
                    {
                        Trace.WriteLine($"{DateTime.Now} Validating Sign in.");
                        // The same state and nonce given to the code flow must be passed here so
                        // the response can be matched to this request.
                        SignInValidationInfo validationinfo = await desktopclient.ValidateSignIn(state, nounce, result);

                        if (!string.IsNullOrEmpty(validationinfo.Error))
                        {
                            // error occurred receiving the access and identity tokens
                            throw new Exception(validationinfo.Error);
                        }

                        Trace.WriteLine($"{DateTime.Now} Validated Sign in -- no errors.");

                        // we have our claims to store
                        SignInSuccessSaveUserInfo(validationinfo.Claims);

                        Trace.WriteLine($"{DateTime.Now} Validating Sign in -- sending usersignedin event.");
                        Events.GetEvent<UserSignedInEvent>().Publish();
                        return;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"{DateTime.Now} Validating Sign in -- exception thrown {ex.Message}.");

                        // Validation failures are reported through the event and not thrown, so
                        // the caller's await finishes normally.
                        Events.GetEvent<LicensingErrorEvent>().Publish(ex.Message);

                        return;
                    }
                }

                Trace.WriteLine($"{DateTime.Now} Send closing window event.");
                Events.GetEvent<SignInWindowClosedEvent>().Publish();
                return;
            }
            catch(Exception ex)
            {
                Trace.WriteLine($"{DateTime.Now} Exception!!!!!! {ex.ToString()}");
                // Rethrown after logging; only failures outside token validation get this far.
                throw;
            }
            finally
            {
                usersigninevent = false;
            }
        }

        /// <summary>
        /// Signs the user out and deletes any stored credentials.
        /// </summary>
        public void SignOut()
        {
            try
            {
                usersignoutevent = true;
                // Only an explicit false from the app stops sign-out; with no handler set,
                // sign-out goes ahead.
                if (UserSigningOut?.Invoke() == false)
                    return;

                // user is moving from a signed in user to no user.
                signedinprincipal = new ClaimsPrincipal(notsignedinprincipal);
                // Licenses are deleted with the user so the offline cache cannot be used after
                // sign-out.
                persistdata.Delete(PersistUserInfoKey);
                persistdata.Delete(PersistLicenseInfoKey);

                Events.GetEvent<UserSignedOutEvent>().Publish();
            }
            finally
            {
                usersignoutevent = false;
            }
        }

        /// <summary>
        /// Attempts to retrieve all licenses.
        /// </summary>
        /// <param name="productids"></param>
        /// <returns></returns>
        public async Task<IEnumerable<SawtoothLicenseInfo>> GetLicenseInfoAsync(params string[] productids)
        {
            // Returns null instead of an empty list when not signed in, so callers can tell the
            // two cases apart.
            if (IsUserSignedIn)
            {
                var licenses = await GetLicenses(productids).ConfigureAwait(false);
                return licenses?.Select(ToSawtoothLicenseInfo);
            }
            else
                return null;
        }

        /// <summary>
        /// Attempts to retrieve one license.
        /// </summary>
        /// <param name="productid"></param>
        /// <returns></returns>
        public async Task<SawtoothLicenseInfo> GetLicenseInfoAsync(string productid)
        {
            if (IsUserSignedIn)
            {
                var license = await GetLicenses(productid).ConfigureAwait(false);
                // Null when no matching valid license is found.
                return ToSawtoothLicenseInfo(license?.FirstOrDefault());
            }
            else
                return null;
        }

        /// <summary>
        /// Attempts to retrieve one license.
        /// </summary>
        /// <param name="productid"></param>
        /// <returns></returns>
        public async Task<License> GetRawLicenseInfoAsync(string productid)
        {
            if (IsUserSignedIn)
            {
                var license = await GetLicenses(productid).ConfigureAwait(false);
                return license?.FirstOrDefault();
            }
            else
                return null;
        }

        #endregion ILicensing

        /// <summary>
        /// Converts from a license model to a sawtooth license info model.
        /// </summary>
        /// <param name="lic"></param>
        /// <returns></returns>
        private SawtoothLicenseInfo ToSawtoothLicenseInfo(License lic)
        {
            // Null in, null out, so a missing license gives a null result and not an exception.
            if (lic == null)
                return null;

            return new SawtoothLicenseInfo(lic.ProductID,
                                           lic.Product,
                                           lic.Size,
                                           lic.Expiration,
                                           this.locale);
        }

        /// <summary>
        /// Saves the user info locally on the computer as JSON.
        /// </summary>
        /// <param name="claims"></param>
        private void SignInSuccessSaveUserInfo(IEnumerable<Claim> claims)
        {
            // needed to prevent updating of the copy on disk from triggering an event to allow it to update here
            // this would have been detected because the IFileSystemWatcher is monitoring for changes of the file
            // on disk
            var tmpusersigninevent = usersigninevent;
            // Saves the flag and restores it afterwards, since this also runs from GetAccessToken
            // outside a sign-in.
            usersigninevent = true;
            CreatePrincipal(claims);
            // Stored as string pairs so the claims can be rebuilt by GetUserInfoFromDisk.
            persistdata.Store(PersistUserInfoKey, claims.ToTuples());
            usersigninevent = tmpusersigninevent;
        }

        /// <summary>
        /// Creates a ClaimsPrincipal from the signin claims.
        /// </summary>
        /// <param name="claims">Not declared as Claim[] by request of the method that calls it.</param>
        private void CreatePrincipal(IEnumerable<Claim> claims)
        {
            // "email" is the name claim type, so UserName returns the email claim.
            var userIdentity = new ClaimsIdentity(claims,
                "AuthorizationCode", "email", "role");

            signedinprincipal = new ClaimsPrincipal(userIdentity);
        }

        /// <summary>
        /// Attempts to get the available licenses to the end user.
        /// </summary>
        /// <param name="productids"></param>
        /// <returns></returns>
        private async Task<IEnumerable<License>> GetLicenses(params string[] productids)
        {
            List<License> returnlicenses = null;
            List<License> licensesfromserver = null;
            bool camefromcache = false;
            try
            {
                // get the latest licenses from the server.
                if (InternetServices.IsAccountWebsiteAvailable)
                {
                    Trace.WriteLine($"{DateTime.Now} GetLicenses GetLicensesFromServer.");
                    var licenses = await GetLicensesFromServer();
                    if (licenses != null)
                    {
                        Trace.WriteLine($"{DateTime.Now} Got licenses.");
                        camefromcache = licenses.LicensesCameFromCache;
                        licensesfromserver = licenses.Licenses.ToList();

                        // An empty list from the server's cache does not overwrite the disk copy;
                        // an empty fresh list does, which clears the offline licenses.
                        if (!camefromcache || licensesfromserver.Any())
                        {
                            // write the latest licenses to disk.
                            WriteLicensesToDisk(licensesfromserver);
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                Trace.WriteLine($"{DateTime.Now} {nameof(GetLicenses)} error unauthorized access exception: " + ex);
                // an authorization error - not signed in or not signed id properly.  In a perfect world
                // all aspects of UI that care will tell the user they can sign in if they wish.
                Events.GetEvent<LicensingErrorEvent>().Publish(ex.Message);
                // Authorization failures skip the disk fallback and return nothing, so an expired
                // sign-in cannot go on running from the offline cache.
                return Enumerable.Empty<License>();
            }
            catch (SawtoothOpenIdException ex)
            {
                Trace.WriteLine($"{DateTime.Now} {nameof(GetLicenses)}" +
                     $" sawtooth open id error: httpstatuscode = {ex.HttpStatusCode}, full: {ex}, json error = " + ex.RawJson);
                // Other HTTP failures fall through to the disk copy below.
                if (ex.HttpStatusCode == HttpStatusCode.Unauthorized)
                {
                    Events.GetEvent<LicensingErrorEvent>().Publish(ex.Message);
                    return Enumerable.Empty<License>();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{DateTime.Now} {nameof(GetLicenses)} other error: " + ex);
            }

            // Falls back to disk when the server gave nothing, or only an empty cached list.
            if (licensesfromserver == null || (camefromcache && !licensesfromserver.Any())) 
            {
                // there was a problem getting the licenses since either the server url is down or the user doesn't have internet connectivity
                // at the moment, so we try to get them from disk

                returnlicenses = GetLicensesFromDisk().ToList();

                // if there are no licenses on disk, it has been deleted because the user has signed out, or
                // because they've signed in without a connection to the internet and we don't want to allow
                // them to use the software!
                if (!returnlicenses.Any())
                {
                    Trace.WriteLine($"{DateTime.Now} No licenses on disk.");
                    // The error only goes out when the license service cannot be reached; an empty
                    // cache with a working connection returns nothing without an event.
                    if (!InternetServices.IsLicenseApiAvailable)
                    {
                        Trace.WriteLine($"{DateTime.Now} Unable to download licenses because of no connectivity to licenseapi.vendor.example.");
                        Events.GetEvent<LicensingErrorEvent>().Publish(CannotReachLicenseApiMessage); 
                    }
                    Trace.WriteLine($"{DateTime.Now} returning no licenses.");
                    return Enumerable.Empty<License>();
                }
            }
            else // we either have licensesfromserver or camefromcache
                returnlicenses = licensesfromserver;

            // No product ids means all products; whether the list came from the server or disk,
            // only licenses that pass Verify are returned.
            return returnlicenses.Where(x =>
                (productids.Length == 0 || productids.Contains(x.ProductID)) &&
                x.Verify().IsValid).ToList();
        }
        /// <summary>
        /// Writes the licenses to disk - used as a cached value for offline access.
        /// </summary>
        /// <param name="licensesfromserver"></param>
        private void WriteLicensesToDisk(IEnumerable<License> licensesfromserver)
        {
            Trace.WriteLine($"{DateTime.Now} Writing licenses to disk.");
            persistdata.Store(PersistLicenseInfoKey, licensesfromserver.ToArray());
            Trace.WriteLine($"{DateTime.Now} Wrote licenses to disk.");
        }

        /// <summary>
        /// Reads the licenses from disk - usually needs to be done when cannot connect to the server.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<License> GetLicensesFromDisk()
        {
            // A missing entry counts as no licenses and not as an error.
            if (!persistdata.Exists(PersistLicenseInfoKey))
                return Enumerable.Empty<License>();

            var licenses = persistdata.Retrieve<License[]>(PersistLicenseInfoKey);
            return licenses;
        }

        /// <summary>
        /// Requests the licenses from the license api based on the authentication.
        /// </summary>
        /// <returns></returns>
        private async Task<GetLicensesModel> GetLicensesFromServer()
        {
            var licenseapi = await GetLicenseApi();
            if (licenseapi != null)
            {
                // The device id goes with every request; it should already be set by the
                // constructor.
                if (string.IsNullOrEmpty(deviceid))
                {
                    throw new InvalidOperationException($"{nameof(deviceid)} cannot be null when requesting licenses.");
                }

                var asmname = Assembly.GetEntryAssembly().GetName();
                var appname = $"{asmname.Name} v{asmname.Version}";
                var licenses = await licenseapi.GetLicensesAsync(appname, deviceid);
                Trace.WriteLine($"{DateTime.Now} - {licenses.Licenses.Count()} licenses were downloaded from the server");
                Trace.WriteLine($"Licenses came from cache = {licenses.LicensesCameFromCache}.");
                return licenses;
            }

            return null;
        }

        /// <summary>
        /// Gets the license api if one is available r returns null.
        /// </summary>
        /// <returns></returns>
        private async Task<ILicenseApiClient> GetLicenseApi()
        {
            var accesstoken = await GetAccessToken();
            return accesstoken != null ? new LicenseApiClient(accesstoken) : null;
        }

        /// <summary>
        /// Gets the access token - if it is expired it is automatically refreshed.  If the otken cannot be
        /// returned an exception is thrown or errors for better clarification.
        /// </summary>
        /// <returns></returns>
        private async Task<string> GetAccessToken()
        {
            // get client information
            Trace.WriteLine($"{DateTime.Now} {nameof(GetAccessToken)} - validating access token");
            // May refresh the tokens; when it does, the new claims are saved so the next call uses
            // them.
            var result = await desktopclient.ValidateAccessToken(signedinprincipal.Claims);
            Trace.WriteLine($"{DateTime.Now} {nameof(GetAccessToken)} - checking result of validating access token");

            switch (result.Result)
            {
                case AccessTokenValidationResult.ValidAccessToken:
                    {
                        return signedinprincipal.GetAccessToken();
                    }
                case AccessTokenValidationResult.NewRefreshToken:
                    {
                        SignInSuccessSaveUserInfo(result.RefreshedClaims);
                        return signedinprincipal.GetAccessToken();
                    }
                case AccessTokenValidationResult.RefreshTokenExpired:
                    {
                        // Caught in GetLicenses, which publishes the message and returns no
                        // licenses.
                        throw new UnauthorizedAccessException("Your sign in has expired.  Please sign in again.");
                    }
                case AccessTokenValidationResult.Error:
                    {
                        throw new Exception(result.ErrorMessage);
                    }
                default:
                    {
                        // Any result value not listed above ends up here.
                        throw new InvalidOperationException($"'{result.Result}' is an unhandled {nameof(AccessTokenValidationResult)}!");
                    }
            }
        }

        public void Dispose()
        {
            ((IDisposable)persistdata).Dispose();
        }
    }
}
