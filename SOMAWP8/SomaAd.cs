/*
 * Requests ads from a remote ad server on a repeating timer, parses the XML reply, downloads and
 * stores the ad image, and raises events on the UI thread. GetAd clears stored ad images and
 * starts a Timer that fires adTimer_Tick at once; each tick pauses the timer, builds a query URL
 * from the targeting fields and asks DataAccess for the XML. DataAccess_NewFileAvailable parses
 * the reply into private fields and, for image ads, chains a second download whose handler writes
 * the bytes to isolated storage and hands off to processReturnedImage on the dispatcher. Downloads
 * report back through the public returnStream, returnContentType and errorMessage1 fields, because
 * DataAccess receives this instance with each request. Reply handling ends in notifyUser, which
 * raises NewAdAvailable or GetAdError, requests the beacon URLs and restarts the timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Linq;
using Microsoft.Phone.Info;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Globalization;
using System.Windows.Threading;
using System.Windows;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Device.Location;

namespace SOMAWP8
{
    /// <summary>
    /// Owns a repeating Timer and a GeoCoordinateWatcher; Dispose releases both, so a caller should
    /// dispose an instance it no longer shows ads with to stop further requests.
    /// </summary>
    public class SomaAd : IDisposable
    {
        /// <summary>
        /// In the event handler OnNewAdAvailable, properties that have been retrieved on the arrival of the new ad can be retrieved.
        /// </summary>
        public delegate void OnNewAdAvailable( object sender, EventArgs e );

        /// <summary>
        ///  Event that is fired when a new ad is available. One can attach a method as a handler to this event to get notified.
        /// </summary>
        public event OnNewAdAvailable NewAdAvailable;

        /// <summary>
        /// Signature of the error event; handlers get the code and description strings that were
        /// stored in _errorCode and _errorDescription when the failure was recorded, and are
        /// invoked on the UI thread by notifyUser.
        /// </summary>
        public delegate void OnGetAdError(object sender, string ErrorCode, string ErrorDescription);

        /// <summary>
        ///  Event that is fired when an error in the process of retrieving an ad vccured. One can attach a method as a handler to this event to get notified.
        /// </summary>
        public event OnGetAdError GetAdError;

        /// <summary>
        /// Each value is turned into the format query parameter in adTimer_Tick: all becomes "all",
        /// img becomes "IMG", txt becomes "txt", richmedia becomes "richmedia"; any other integer
        /// cast to this enum falls back to "IMG".
        /// </summary>
        public enum FormatRequested
        {
            all = 0,
            img = 1,
            txt = 2,
            richmedia = 3
        }

        /// <summary>
        /// Held while old ad images are pruned and the new image is written, so two image downloads
        /// finishing together cannot write or delete files at the same moment.
        /// </summary>
        private object lockIso = new object();
        /// <summary>
        /// Held while a reply is loaded and its nodes are copied into the ad fields, so overlapping
        /// replies cannot interleave their field writes.
        /// </summary>
        private object lockXml = new object();

        /// <summary>
        /// Performs every HTTP request of this class; its NewFileAvailable event is subscribed just
        /// before each request and unsubscribed in the handler, so each handler runs once per
        /// download.
        /// </summary>
        private DataAccess myDataAccess;
        /// <summary>
        /// Indicates the AdSpace foor which the ads are requested.
        /// </summary>
        private int _adspace;
        /// <summary>
        /// Indicates the Publisher id.
        /// </summary>
        private int _pub;
        /// <summary>
        /// Height of the space on the user's display for which ads are requested  
        /// </summary>
        private int _adSpaceHeight = 80;
        /// <summary>
        /// Width of the space on the user's display for which ads are requested  
        /// </summary>
        private int _adSpaceWidth = 480;

        /// <summary>
        ///  Type of the ad returned, permissible values are IMG (image), TXT(text) or unknown(not set)
        /// </summary>
        private string _adType = "image";


        /// <summary>
        /// Time interval in milliseconds after which a call to Ralvato adserver is made  
        /// </summary>
        private int _adInterval = 60000;
        /// <summary>
        /// Sent as the age parameter only when greater than zero, so the default 0 means no age is
        /// sent.
        /// </summary>
        private int _age;
        private string _gender;
        private string _kws;
        private string _qs;
        private string _city;
        private string _country;
        private string _countrycode;
        private string _state;
        private string _zip;
        /// <summary>
        /// Holds "latitude%2Clongitude" with an already URL-encoded comma, which is why
        /// adTimer_Tick appends it without further escaping; filled by MyStatusChanged or by the
        /// Gps setter.
        /// </summary>
        private string _gps;
        private string _link;
        private string _adText;
        private BitmapImage _adImage;
        /// <summary>
        /// Return value as part of the response from the Soma API indicating the status of Ad request. Permissible values are "ok" or "error".
        /// </summary>
        private string _status;
        /// <summary>
        /// User id read from the user element of the reply; it is reset on every tick.
        /// </summary>
        private string _id;
        private string _adId;
        private string _logId;
        private string _validStart;
        private string _validEnd;
        private string _validMax;
        private string _actionTarget;
        private string _actionType;
        private string _actionAcc;
        /// <summary>
        /// Unlike most ad fields this one is not reset at the start of a tick, so it keeps the last
        /// mediadata value any reply carried.
        /// </summary>
        private string _mediaData;

        /// <summary>
        /// Beacon URLs collected from the current reply; cleared at each tick, filled while
        /// parsing, and each one is requested in notifyUser after the user has been notified.
        /// </summary>
        private List<string> beacons;

        /// <summary>
        /// Body of the most recent download; the completion handlers read it as the XML reply or as
        /// the image bytes, depending on which request just finished.
        /// </summary>
        public Stream returnStream;
        /// <summary>
        /// Content type of the most recent download; the image handler picks the file suffix from
        /// its first characters.
        /// </summary>
        public string returnContentType;
        /// <summary>
        /// Error code if Status = "error"
        /// 42    No Ad Available
        /// 84    Missing parameters
        /// 101   Invalid UserID
        /// 106    Unknown or missing Publisher ID
        /// 107    Various errors
        /// 108    Communications failure - device or service
        /// </summary>
        public enum ErrorCodes
        {
            /// <summary>
            /// Of these codes, this class itself only ever produces 108, stored as the string "108"
            /// for every failure it detects locally; the other codes can only arrive in the
            /// server's error element.
            /// </summary>
            No_Ad_Available = 42,
            Missing_Parameters = 84,
            User_ID_Invalid = 101,
            Unknown_Publisher_Id = 106,
            Various_Errors = 107,
            Communications_Error = 108
        }
        private string _errorCode;
        /// <summary>
        /// Error description if Status = "error"
        /// </summary>
        private string _errorDescription;
        /// <summary>
        /// Exposed through the Debug property; nothing in this class reads it.
        /// </summary>
        private bool _debug;
        private bool _imageOK;
        /// <summary>
        /// Sent as modifyrm=true or modifyrm=false on every request.
        /// </summary>
        private bool _modifyRM;
        /// <summary>
        /// Fixed prefix of every stored ad image file name; both the cleanup in GetAd and the
        /// pruning in the image handler match files by this prefix.
        /// </summary>
        private string adImageFileName = "adImage";
        /// <summary>
        /// Full isolated storage path of the most recently saved image, such as the app folder plus
        /// "adImage7.png".
        /// </summary>
        private string _adImageFileName;
        /// <summary>
        /// Extension chosen for the saved image, one of "gif", "jpg" or "png"; it also decides
        /// whether processReturnedImage loads the image.
        /// </summary>
        private string _adImageFileNameSuffix;
        /// <summary>
        /// Paused at the start of each tick and restarted in notifyUser, so at most one ad request
        /// is in progress at a time; set to null by Dispose, which both of those methods check.
        /// </summary>
        private Timer getAdLoop;

        /// <summary>
        /// A non-empty errorMessage1 is treated by every completion handler as a failed download;
        /// errorMessage2 and errorMessage3 are only passed on to the error log.
        /// </summary>
        public string errorMessage1 = "";
        public string errorMessage2 = "";
        public string errorMessage3 = "";
        private GeoCoordinateWatcher watcher;
        /// <summary>
        /// Readable text for the last location status change; written on the UI thread by
        /// MyStatusChanged.
        /// </summary>
        private string geoStatus;
        /// <summary>
        /// Never changed in this class, so every request is sent with portrait=True.
        /// </summary>
        private bool _portrait = true;
        private bool _locationUseOK = true;
        /// <summary>
        /// Per-instance session id: 64 uppercase hex characters built in the constructor and sent
        /// with every request.
        /// </summary>
        private string _session;
        /// <summary>
        /// Copy of returnContentType taken on the UI thread when the image is processed.
        /// </summary>
        private string _returnContentType = "";
        /// <summary>
        /// Image ads are requested unless the Format property is changed before the next tick.
        /// </summary>
        private FormatRequested _format = FormatRequested.img;
        /// <summary>
        /// Counts saved images that were not loaded into AdImage because their suffix was neither
        /// "jpg" nor "png".
        /// </summary>
        public int gifImageCount;

        public SomaAd()
        {
            Globals.InitializeGlobals(this);
            // The image object is created here so that AdImage is never null; processReturnedImage
            // loads every new JPEG or PNG into this same instance with SetSource.
            myDataAccess = new DataAccess();

            _adImage = new BitmapImage();
            beacons = new List<string>();

            // Hashes the current UTC time text with SHA-256 and writes each of the 32 bytes as two
            // uppercase hex digits (a byte of 10 becomes "0A"), giving a 64-character session id.
            SHA256Managed hasher = new SHA256Managed();
            byte[] hash = hasher.ComputeHash(Encoding.UTF8.GetBytes(DateTime.UtcNow.ToString()));
            StringBuilder hashString = new StringBuilder();
            foreach (byte x in hash)
            {
                hashString.Append(String.Format("{0:X2}", x));
            }
            _session = hashString.ToString();
            // At this point _locationUseOK still has its initializer value true, so the watcher is
            // always started; setting LocationUseOK later only controls whether the gps parameter
            // is sent.
            if (_locationUseOK)
            {
                watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.Default);
                // The watcher only reports movement of at least 20 metres; this class listens to
                // StatusChanged only and does not subscribe to position changes.
                watcher.MovementThreshold = 20;
                watcher.StatusChanged += new EventHandler<GeoPositionStatusChangedEventArgs>(watcher_StatusChanged);
                watcher.Start();
            }
        }

        // The event handler for the StatusChanged event.
        void watcher_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {
            // Call the marshaling method. 
            Deployment.Current.Dispatcher.BeginInvoke(() => MyStatusChanged(e));
        }

        // Runs on the UI thread and records the location status.
        private void MyStatusChanged(GeoPositionStatusChangedEventArgs e)
        {
            // Every status is turned into readable text in geoStatus; only Ready also takes a
            // coordinate.
            switch (e.Status)
            {
                case GeoPositionStatus.Disabled:
                    if (watcher.Permission == GeoPositionPermission.Denied)
                        geoStatus = "you have disabled the Location Service on your device.";
                    else
                        geoStatus = "location is not functioning on this device";
                    break;

                case GeoPositionStatus.Initializing:
                    geoStatus = "location is initializing";
                    break;

                case GeoPositionStatus.NoData:
                    geoStatus = "Location data is not available.";
                    break;

                // The first Ready status stores one coordinate and stops the watcher, so _gps
                // keeps that position for the rest of the session unless the Gps setter replaces
                // it.
                case GeoPositionStatus.Ready:
                    geoStatus = "Location data is available.";
                    GeoCoordinate geo = watcher.Position.Location;
                    // Formats with the invariant culture so the decimal point stays a dot on every
                    // device; for latitude 52.5 and longitude 13.4 this gives "52.5%2C13.4".
                    _gps = geo.Latitude.ToString(CultureInfo.InvariantCulture)
                       + "%2C" + geo.Longitude.ToString(CultureInfo.InvariantCulture);
                    watcher.Stop();
                    break;
            }

        }

        /// <summary>
        /// set or get the adspace id that you provided to you by SOMA. You need to set this prior to calling AdManager.GetAd().
        /// </summary>
        public int Adspace
        {
            get { return this._adspace; }
            set { this._adspace = value; }
        }
        /// <summary>
        /// set or get the publication id that you provided to you by SOMA. You need to set this prior to calling AdManager.GetAd().
        /// </summary>
        public int Pub
        {
            get { return this._pub; }
            set { this._pub = value; }
        }
        /// <summary>
        /// set or get the height of the adspace on your device onto which the ad will be displayed. You need to set this prior to calling AdManager.GetAd().
        /// </summary>
        public int AdSpaceHeight
        {
            get { return this._adSpaceHeight; }
            set { this._adSpaceHeight = value; }
        }
        /// <summary>
        /// set or get the width of the adspace on your device onto which the ad will be displayed. You need to set this prior to calling AdManager.GetAd().
        /// </summary>
        public int AdSpaceWidth
        {
            get { return this._adSpaceWidth; }
            set { this._adSpaceWidth = value; }
        }

        /// <summary>
        /// set or get the frequency length (in milliseconds) in which the ads are retrieved from the SOMA ad server when automatic ad retrieval is switched on. You need to set this prior to calling AdManager.GetAd().
        /// </summary>
        public int AdInterval
        {
            get
            {
                return this._adInterval;
            }
            set
            {
                // Values of 60000 or less are raised to 60000; for example 30000 is stored as
                // 60000 while 90000 is kept. The value sets the period of the timer created by the
                // next GetAd call and the restart delay used by notifyUser.
                if (value > 60000)
                {
                    this._adInterval = value;
                }
                else
                {
                    this._adInterval = 60000;
                }
            }
        }

        /// <summary>
        /// Controls only whether the stored coordinate is added to the query; it does not start or
        /// stop the watcher.
        /// </summary>
        public bool LocationUseOK
        {
            get { return this._locationUseOK; }
            set { this._locationUseOK = value; }
        }

        public bool Debug
        {
            get { return _debug; }
            set { this._debug = value; }
        }

        public FormatRequested Format
        {
            get { return _format; }
            set { this._format = value; }
        }

        /// <summary>
        /// Decides whether each request carries modifyrm=true or modifyrm=false.
        /// </summary>
        public bool ModifyRM
        {
            get { return _modifyRM; }
            set { this._modifyRM = value; }
        }

        public int Age
        {
            get { return this._age; }
            set { this._age = value; }
        }

        public string Gender
        {
            //m or f or empty
            get { return this._gender; }
            // Only "m" or "f" are stored; any other value, including null or the empty string, is
            // ignored and the previous value stays in place.
            set
            {
                if (value == "m" || value == "f")
                {
                    this._gender = value;
                }
            }
        }

        /// <summary>
        /// Keywords and the fields below are escaped with Uri.EscapeDataString when the query is
        /// built and are sent only when not null or empty.
        /// </summary>
        public string Kws
        {
            get { return this._kws; }
            set { this._kws = value; }
        }
        public string Qs
        {
            get { return this._qs; }
            set { this._qs = value; }
        }
        public string City
        {
            get { return this._city; }
            set { this._city = value; }
        }
        public string Country
        {
            get { return this._country; }
            set { this._country = value; }
        }
        public string Countrycode
        {
            get { return this._countrycode; }
            set { this._countrycode = value; }
        }
        public string State
        {
            get
            { return this._state; }
            set { this._state = value; }
        }
        public string Zip
        {
            get { return this._zip; }
            set { this._zip = value; }
        }
        public string Gps
        {
            get { return this._gps; }
            set { this._gps = value; }
        }

        /// <summary>
        /// Exposes the action target attribute of the last parsed ad; it is reset to empty at each
        /// tick.
        /// </summary>
        public string Uri
        {
            get { return this._actionTarget; }
            set { this._actionTarget = value; }
        }
        /// <summary>
        /// Get the background image URL of the ad.
        /// </summary>
        public string AdImageUri
        {
            // Holds the link element of the last parsed ad; for image ads this is the URL that the
            // image is downloaded from.
            get { return this._link; }
            set { this._link = value; }
        }

        public string MediaData
        {
            get { return this._mediaData; }
            set { this._mediaData = value; }
        }


        /// <summary>
        /// Holds the type attribute of the last parsed ad, compared case-sensitively against "IMG",
        /// "TXT" and "RICHMEDIA"; the "image" initializer is replaced with an empty string at the
        /// first tick.
        /// </summary>
        public string AdType
        {
            get { return this._adType; }
            set { this._adType = value; }
        }

        /// <summary>
        /// Get the text of the ad
        /// </summary>
        public string AdText
        {
            get { return this._adText; }
            set { this._adText = value; }
        }
        /// <summary>
        /// Get the image of the ad
        /// </summary>
        public BitmapImage AdImage
        {
            // Reassigning this replaces the instance that processReturnedImage fills with
            // SetSource on later image ads.
            get { return this._adImage; }
            set { this._adImage = value; }
        }
        /// <summary>
        /// Get the file name of the stored ad image
        /// </summary>
        public string AdImageFileName
        {
            get { return this._adImageFileName; }
            set { this._adImageFileName = value; }
        }
        /// <summary>
        /// Returns the file suffix ("gif", "jpg" or "png") chosen for the saved image, not the MIME
        /// type sent by the server.
        /// </summary>
        public string ContentType
        {
            get { return this._adImageFileNameSuffix; }
        }
        /// <summary>
        /// Return value as part of the response from the Soma API indicating the status of Ad request. Permissible values are "ok" or "error".
        /// </summary>
        public string Status
        {
            // Set to "error" by this class for every failure it detects, otherwise taken from the
            // status element of the reply; notifyUser compares it with "error" to pick the event.
            get { return this._status; }
            set { this._status = value; }
        }
        /// <summary>
        /// Error code if Status = "error"
        /// 42    No Ad Available
        /// 84    Missing parameters
        /// 101   Invalid UserID
        /// 106    Unknown Publisher ID
        /// 108    Communications failure - device or service
        /// </summary>
        public string ErrorCode
        {
            get { return this._errorCode; }
            set { this._errorCode = value; }
        }
        /// <summary>
        /// Error description if Status = "error"
        /// </summary>        
        public string ErrorDescription
        {
            get { return this._errorDescription; }
            set { this._errorDescription = value; }
        }
        /// <summary>
        /// Set false before the image file is written and true once the file has been fully copied
        /// and closed.
        /// </summary>
        public bool ImageOK
        {
            get { return this._imageOK; }
            set { this._imageOK = value; }
        }

        /// <summary>
        /// This is the method that calls Ralvato to get an Ad. There are two ways one can get an ad from Ralvato. One would be to call
        /// this method every time there is a need for an ad. You can take total control of periodicity of calling this method. 
        /// The second way is to let the AdManager make all the calls to the external the Soma Ad Server.In this case you need to call 
        /// AdManager.GetAd() only once. This is the default behavior and this takes care of the thread management. It was chosen so because 
        /// of its simplicity of not having  to externally call this method ever. Default value is 60 seconds.
        /// </summary>
        public void GetAd()
        {
            // Removes ad images stored earlier before starting, so the file counter in Globals and
            // the files in storage start from a clean folder; any failure while listing or
            // deleting is swallowed so a locked file cannot stop ads from starting.
            IsolatedStorageFile iStore = IsolatedStorageFile.GetUserStoreForApplication();
            iStore.CreateDirectory(Globals.appPath);
            try
            {
                string mask = Globals.appPath + "\\" + adImageFileName + "*.*";
                string[] filesToClear = iStore.GetFileNames(mask);
                foreach (var item in filesToClear)
                {
                    // The wildcard mask already filters by prefix; the length and prefix tests
                    // restrict deletion to names that really begin with "adImage" and have more
                    // characters after it.
                    if (item.Length > adImageFileName.Length)
                    {
                        if (item.Substring(0, adImageFileName.Length) == adImageFileName)
                        {
                            iStore.DeleteFile(Globals.appPath + "\\" + item);
                        }
                    }
                }
            }
            catch
            {
            }
            iStore.Dispose();
            object myState = new object();
            TimerCallback callback = new TimerCallback(adTimer_Tick);
            // Disposing an existing timer before creating the new one means repeated GetAd calls
            // do not run several request loops side by side.
            if (getAdLoop != null)
                getAdLoop.Dispose();
            // A due time of 0 makes the first request start at once; later periods are set again
            // by notifyUser, because each tick pauses the timer.
            getAdLoop = new Timer(callback, myState, 0, _adInterval);
        }

        private void adTimer_Tick(object myState)
        {
            // Pauses the timer while this request is running so a slow reply cannot overlap the
            // next tick; a null timer means Dispose has run, and no request is made.
            if (getAdLoop != null)
                getAdLoop.Change(Timeout.Infinite, Timeout.Infinite);
            else
                return;

            // Clears every result field from the previous ad so stale values cannot mix into this
            // reply; for example a reply without a link leaves _link empty, which the image branch
            // reports as an error.
            _status = string.Empty;
            _id = string.Empty;
            _adId = string.Empty;
            _adType = string.Empty;
            _logId = string.Empty;
            _validEnd = string.Empty;
            _validMax = string.Empty;
            _validStart = string.Empty;
            _link = string.Empty;
            _actionAcc = string.Empty;
            _actionTarget = string.Empty;
            _actionType = string.Empty;
            _adText = string.Empty;
            _errorCode = string.Empty;
            _errorDescription = string.Empty;
            beacons.Clear();

            StringBuilder strB = new StringBuilder();
            strB.Append(Globals.HttpUrl);
            strB.Append("?adspace=" + _adspace);
            strB.Append("&pub=" + _pub);
            strB.Append("&beacon=true");
            strB.Append("&client=" + Globals.client);
            // Fixed fields come first in the URL; the optional targeting fields below are added
            // only when they hold a value.
            strB.Append("&apiver=413");
            if (_format == FormatRequested.all)
            {
                strB.Append("&format=all");
            }
            else if (_format == FormatRequested.img)
            {
                strB.Append("&format=IMG");
            }
            else if (_format == FormatRequested.richmedia)
            {
                strB.Append("&format=richmedia");
            }
            else if (_format == FormatRequested.txt)
            {
                strB.Append("&format=txt");
            }
            else
            {
                strB.Append("&format=IMG");
            }
            if (_modifyRM)
            {
                strB.Append("&modifyrm=true");
            }
            else
            {
                strB.Append("&modifyrm=false");
            }
            strB.Append("&ownid=" + Globals.mySettings.ownId);
            strB.Append("&response=XML");
            strB.Append("&height=" + _adSpaceHeight);
            strB.Append("&width=" + _adSpaceWidth);
            strB.Append("&msisdnhash=" + Globals.mySettings.phoneNumberHash);
            // An age of 0 or below, the default, is left out of the query.
            if (_age > 0) strB.Append("&age=" + _age.ToString());
            // Gender is appended unescaped because its setter only accepts "m" or "f".
            if (_gender != string.Empty && _gender != null) strB.Append("&gender=" + _gender);
            if (_kws != string.Empty && _kws != null) strB.Append("&kws=" + System.Uri.EscapeDataString(_kws));
            if (_qs != string.Empty && _qs != null) strB.Append("&qs=" + System.Uri.EscapeDataString(_qs));
            if (_city != string.Empty && _city != null) strB.Append("&city=" + System.Uri.EscapeDataString(_city));
            if (_country != string.Empty && _country != null) strB.Append("&country=" + System.Uri.EscapeDataString(_country));
            if (_countrycode != string.Empty && _countrycode != null) strB.Append("&countrycode=" + System.Uri.EscapeDataString(_countrycode));
            // The coordinate is sent only when one is known and LocationUseOK is true; it is not
            // escaped again because the comma is already encoded.
            if (_gps != string.Empty && _gps != null && _locationUseOK) strB.Append("&gps=" + _gps);
            if (_state != string.Empty && _state != null) strB.Append("&state=" + System.Uri.EscapeDataString(_state));
            if (_zip != string.Empty && _zip != null) strB.Append("&zip=" + System.Uri.EscapeDataString(_zip));
            // Boolean.ToString gives "True" or "False" with a capital first letter.
            strB.Append("&portrait=" + _portrait.ToString());
            strB.Append("&session=" + _session);
            strB.Append("&adcount=1");

            // Subscribed before the request is issued so the completion cannot be missed; the
            // handler removes this subscription as its first step, so a handler runs once per
            // request.
            myDataAccess.NewFileAvailable += new DataAccess.OnFileAvailable(DataAccess_NewFileAvailable);

            myDataAccess.GetFile(strB.ToString(), this);
            // Logs a failure that DataAccess has already recorded in errorMessage1 by the time
            // GetFile returns; the completion handler makes the same check and reports the error
            // to the user.
            if (errorMessage1 != "")
            {
                ErrorLog.PutError("GetAd adImage XML failed", errorMessage1, errorMessage2, errorMessage3, this);
            }
        }

        private void DataAccess_NewFileAvailable()
        {
            // Removing a newly created delegate works because delegates to the same method on the
            // same instance compare equal.
            myDataAccess.NewFileAvailable -= new DataAccess.OnFileAvailable(DataAccess_NewFileAvailable);
            XDocument xmlDoc = null;
            try
            {
                lock (lockXml)
                {
                    // A non-empty errorMessage1 skips parsing and records a communications failure
                    // with code "108" instead.
                    if (errorMessage1 == "")
                    {
                        // A missing body, or one of 100 bytes or fewer, is not parsed; the ad type
                        // then stays empty from the tick reset, so the reply ends in the unknown
                        // ad type branch below with code "108".
                        if (returnStream != null && returnStream.Length > 100)
                        {
                            xmlDoc = XDocument.Load(returnStream, LoadOptions.PreserveWhitespace);
                            if (xmlDoc != null)
                            {
                                XElement root = xmlDoc.Root;
                                // Walks only the direct children of the root by local name, so
                                // namespace prefixes are ignored and unknown elements are skipped;
                                // if several ad elements arrive, later ones overwrite the
                                // single-value fields while beacons accumulate from all of them.
                                foreach (var rootNodes in root.Elements())
                                {
                                    if (rootNodes.Name.LocalName == "status")
                                    {
                                        _status = rootNodes.Value;
                                    }
                                    else if (rootNodes.Name.LocalName == "error")
                                    {
                                        foreach (var errorNodes in rootNodes.Elements())
                                        {
                                            if (errorNodes.Name.LocalName == "code")
                                            {
                                                _errorCode = errorNodes.Value;
                                            }
                                            else if (errorNodes.Name.LocalName == "desc")
                                            {
                                                _errorDescription = errorNodes.Value;
                                            }
                                        }
                                    }
                                    else if (rootNodes.Name.LocalName == "user")
                                    {
                                        foreach (var userNodes in rootNodes.Elements())
                                        {
                                            if (userNodes.Name.LocalName == "id")
                                            {
                                                _id = userNodes.Value;
                                            }
                                        }
                                    }
                                    else if (rootNodes.Name.LocalName == "ads")
                                    {
                                        foreach (var adNodes in rootNodes.Elements())
                                        {
                                            if (adNodes.Name.LocalName == "ad")
                                            {
                                                foreach (var attrib in adNodes.Attributes())
                                                {
                                                    if (attrib.Name.LocalName == "id")
                                                    {
                                                        _adId = attrib.Value;
                                                    }
                                                    else if (attrib.Name.LocalName == "type")
                                                    {
                                                        _adType = attrib.Value;
                                                    }
                                                }

                                                foreach (var adContent in adNodes.Elements())
                                                {
                                                    if (adContent.Name.LocalName == "log-id")
                                                    {
                                                        _logId = adContent.Value;
                                                    }
                                                    else if (adContent.Name.LocalName == "valid")
                                                    {
                                                        foreach (var attrib in adContent.Attributes())
                                                        {
                                                            if (attrib.Name.LocalName == "start")
                                                            {
                                                                _validStart = attrib.Value;
                                                            }
                                                            else if (attrib.Name.LocalName == "end")
                                                            {
                                                                _validEnd = attrib.Value;
                                                            }
                                                            else if (attrib.Name.LocalName == "max")
                                                            {
                                                                _validMax = attrib.Value;
                                                            }
                                                        }
                                                    }
                                                    else if (adContent.Name.LocalName == "mediadata")
                                                    {
                                                        _mediaData = adContent.Value;
                                                    }
                                                    else if (adContent.Name.LocalName == "link")
                                                    {
                                                        _link = adContent.Value;
                                                    }
                                                    else if (adContent.Name.LocalName == "action")
                                                    {
                                                        foreach (var attrib in adContent.Attributes())
                                                        {
                                                            if (attrib.Name.LocalName == "target")
                                                            {
                                                                _actionTarget = attrib.Value;
                                                            }
                                                            else if (attrib.Name.LocalName == "type")
                                                            {
                                                                _actionType = attrib.Value;
                                                            }
                                                            else if (attrib.Name.LocalName == "acc")
                                                            {
                                                                _actionAcc = attrib.Value;
                                                            }
                                                        }
                                                    }
                                                    else if (adContent.Name.LocalName == "adtext")
                                                    {
                                                        _adText = adContent.Value;
                                                    }
                                                    else if (adContent.Name.LocalName == "beacons")
                                                    {
                                                        foreach (var beaconC in adContent.Elements())
                                                        {
                                                            if (beaconC.Name.LocalName == "beacon")
                                                            {
                                                                beacons.Add(beaconC.Value);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        ErrorLog.PutError("Error occurred during retrieval of ad XML", errorMessage1, errorMessage2, errorMessage3, this);
                        _status = "error";
                        _errorCode = "108";
                        _errorDescription = "Communications failure retrieving ad: " + errorMessage1;
                    }
                }
            }
            //our node parsers probablr didn't work on XML returned from the ralvato ad servers
            catch (Exception err)
            {
                string myErr2 = "";
                if (err.InnerException != null) myErr2 = err.InnerException.ToString();
                // When the document did load, its full text replaces the inner exception text in
                // the log, so the log entry shows the reply that failed to parse.
                if (xmlDoc != null) myErr2 = xmlDoc.ToString();
                ErrorLog.PutError("Parsing Soma Response XML has failed", err.Message, myErr2, err.StackTrace, this);
                _status = "error";
                _errorCode = "108";
                _errorDescription = "Invalid XML was retrieved";
            }
           // Both server-reported errors and local failures recorded above stop here; notifyUser
           // raises GetAdError and restarts the timer.
           if (_status == "error")
           {
               notifyUser();
               return;
           }
       
            // The type comparisons are case-sensitive: "IMG" starts a second download, "TXT" and
            // "RICHMEDIA" are reported at once, and anything else, including an empty type,
            // becomes an error.
            if (_adType == "IMG")
            {
                if (_link == string.Empty)
                {
                    string myErr = "";
                    if (xmlDoc != null) myErr = xmlDoc.ToString();
                    ErrorLog.PutError("no Image url specified in Response XML", "", "", myErr, this);
                    _status = "error";
                    _errorCode = "108";
                    _errorDescription = "no Image url specified in Response XML";
                    notifyUser();
                    return;
                }
                try
                {
                    // The image handler is subscribed before the download starts; on failure it is
                    // removed again so a later download does not trigger it.
                    myDataAccess.NewFileAvailable += new DataAccess.OnFileAvailable(myDataAccess_NewAdImageAvailable);
                    myDataAccess.GetFile(_link, this);
                }
                catch (Exception err)
                {
                    string myErr2 = "";
                    if (err.InnerException != null) myErr2 = err.InnerException.ToString();
                    ErrorLog.PutError("HTTP Get for Ad Image failed", err.Message, myErr2, err.StackTrace, this);
                    myDataAccess.NewFileAvailable -= new DataAccess.OnFileAvailable(myDataAccess_NewAdImageAvailable);
                    _status = "error";
                    _errorCode = "108";
                    _errorDescription = "HTTP Get for Ad Image failed, " + err.Message;
                    notifyUser();
                }
            }
            else if (_adType == "TXT" || _adType == "RICHMEDIA")
            {
                // Text and rich media ads need no further download, so the user is notified
                // straight away with the parsed fields.
                notifyUser();
            }
            else
            {
                string myErr = "";
                if (xmlDoc != null) myErr = xmlDoc.ToString();
                ErrorLog.PutError("Unknown AdType: " + _adType, "", "Response Ignored", myErr, this);
                _status = "error";
                _errorCode = "108";
                _errorDescription = "Unknown ad type from Ralvato:" + _adType;
                notifyUser();
            }
        }

        private void myDataAccess_NewAdImageAvailable()
        {
            try
            {
                // Removed first so this handler runs once per image download even if the code
                // below throws.
                myDataAccess.NewFileAvailable -= new DataAccess.OnFileAvailable(myDataAccess_NewAdImageAvailable);
                if (errorMessage1 == "")
                {
                    lock (lockIso)
                    {
                        IsolatedStorageFile iStore = IsolatedStorageFile.GetUserStoreForApplication();
                        int streamLength = (int)returnStream.Length;
                        string mask = Globals.appPath + "\\" + adImageFileName + "*.*";
                        string[] filesToClear = iStore.GetFileNames(mask);
                        // Keeps only the ten most recent numbers; with Globals.adImageCount at 25
                        // the bottom is 15, so "adImage14.gif" is deleted while "adImage15.jpg" is
                        // kept.
                        int adImageCountBottom = Globals.adImageCount - 10;
                        foreach (var item in filesToClear)
                        {
                            if (item.Length > adImageFileName.Length)
                            {
                                if (item.Substring(0, adImageFileName.Length) == adImageFileName)
                                {
                                    // Takes the digits between the prefix and a four-character
                                    // ".ext" ending; for "adImage23.png" that is "23". This
                                    // depends on every stored name using a three-letter suffix, as
                                    // the names built below do.
                                    int savedAdImageCount = Convert.ToInt32(item.Substring(adImageFileName.Length, item.Length - adImageFileName.Length - 4));
                                    if (savedAdImageCount < adImageCountBottom)
                                    {
                                        iStore.DeleteFile(Globals.appPath + "\\" + item);
                                    }
                                }
                            }
                        }
                        _imageOK = false;

                        // GIF is the default suffix; the checks below switch to jpg or png when
                        // the content type starts with "image/j", "jpeg", "image/png" or "png".
                        // Each length guard keeps Substring from running on a shorter string, so
                        // "png" alone only reaches the last test.
                        _adImageFileNameSuffix = "gif";


                        if (returnContentType.Length > 6)
                        {
                            if (returnContentType.Substring(0, 7) == "image/j") _adImageFileNameSuffix = "jpg";
                        }
                        if (returnContentType.Length > 3)
                        {
                            if (returnContentType.Substring(0, 4) == "jpeg") _adImageFileNameSuffix = "jpg";
                        }
                        if (returnContentType.Length > 8)
                        {
                            if (returnContentType.Substring(0, 9) == "image/png") _adImageFileNameSuffix = "png";
                        }
                        if (returnContentType.Length > 2)
                        {
                            if (returnContentType.Substring(0, 3) == "png") _adImageFileNameSuffix = "png";
                        }
                        // The name uses the counter before incrementing it, so each saved image
                        // gets a new number, for example "adImage25.jpg" followed by "adImage26"
                        // next time.
                        _adImageFileName = Globals.appPath + "\\" + adImageFileName + Convert.ToString(Globals.adImageCount) + "." + _adImageFileNameSuffix;
                        Globals.adImageCount++;
                        BinaryReader reader = new BinaryReader(returnStream);
                        BinaryWriter writer = new BinaryWriter(new IsolatedStorageFileStream(_adImageFileName, FileMode.Create, iStore));
                        // Copies in 1024-byte blocks until ReadBytes returns an empty array at the
                        // end of the stream; the writer is closed before the file is opened again
                        // in processReturnedImage.
                        byte[] bytes = reader.ReadBytes(1024);
                        while (bytes.Length > 0)
                        {
                            writer.Write(bytes);
                            bytes = reader.ReadBytes(1024);
                        }
                        writer.Close();
                        reader.Close();
                        iStore.Dispose();
                        _imageOK = true;

                    }
                    // The file is written on this thread, and only the step that creates the image
                    // object is queued to the dispatcher; processReturnedImage then notifies the
                    // user itself.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        processReturnedImage(_adImageFileName);  //what a shame that the bitmapimage ui objects have to be instantiated on the UI thread...
                    }
                );
                }
                else
                {
                    ErrorLog.PutError("Error occurred during retrieval of ad Image", errorMessage1, errorMessage2, errorMessage3, this);
                    _status = "error";
                    _errorCode = "108";
                    // The content type is included so failures can be traced to the kind of image
                    // that was being downloaded.
                    _errorDescription = "Communications failure retrieving the ad image: " + errorMessage1 + " for Content Type: " + returnContentType.ToString();
                    notifyUser();
                }
            }
            catch (Exception err)
            {
                string myErr2 = "";
                if (err.InnerException != null) myErr2 = err.InnerException.ToString();
                ErrorLog.PutError("Saving Ad Image in Isolated Storage failed", err.Message, myErr2, err.StackTrace, this);
                _status = "error";
                _errorCode = "108";
                _errorDescription = "Saving Ad Image in Isolated Storage has failed, " + err.Message + " for Content Type: " + returnContentType.ToString();
                notifyUser();
            }

        }

        /// <summary>
        /// Runs on the UI thread and always ends in notifyUser through the finally block, so
        /// success and failure both raise an event and restart the timer.
        /// </summary>
        private void processReturnedImage(string myAdImageFilename)
        {
            try
            {
                _returnContentType= returnContentType;
                // Only JPEG and PNG files are loaded into AdImage; for a GIF the file stays in
                // storage, the counter goes up and AdImage keeps its previous picture.
                if (_adImageFileNameSuffix == "jpg" || _adImageFileNameSuffix == "png")
                {
                    byte[] data = null;
                    using (IsolatedStorageFile fileStore = IsolatedStorageFile.GetUserStoreForApplication())
                    using (IsolatedStorageFileStream stream = fileStore.OpenFile(_adImageFileName, FileMode.Open, FileAccess.Read))
                    {
                        // Reads the whole file into memory and closes the storage stream before
                        // decoding, so the file is not held open by the image object.
                        data = new byte[stream.Length];
                        stream.Read(data, 0, data.Length);
                        stream.Close();
                    }
                    MemoryStream memStream = new MemoryStream(data);
                    // Loads the new picture into the same BitmapImage that AdImage exposes, so a
                    // UI element bound to that instance shows the new ad.
                    AdImage.SetSource(memStream);
                    int myImageHeight = AdImage.PixelHeight;
                    int myImageWidth = AdImage.PixelWidth;
                }
                else  
                {
                    gifImageCount++;
                }
            }
            catch (SystemException sysErr)
            {
                string myErr2 = "";
                if (sysErr.InnerException != null) myErr2 = sysErr.InnerException.ToString();
                ErrorLog.PutError("Assigning stream from Isolated Storage to adImage has failed", sysErr.Message, myErr2, sysErr.StackTrace, this);
                _status = "error";
                _errorCode = "108";
                _errorDescription = "Getting Ad Image from Isolated Storage has failed, " + sysErr.Message;
            }
            catch (Exception err)
            {
                string myErr2 = "";
                if (err.InnerException != null) myErr2 = err.InnerException.ToString();
                ErrorLog.PutError("Assigning stream from Isolated Storage to adImage has failed", err.Message, myErr2, err.StackTrace, this);
                _status = "error";
                _errorCode = "108";
                _errorDescription = "Getting Ad Image from Isolated Storage has failed, " + err.Message;
            }
            finally
            {
                // The finally runs after either catch, so a load failure is reported through
                // GetAdError with code "108".
                notifyUser();
            }
        }

        private void notifyUser()
        {

            try
            {

                // Error status takes precedence over a new ad; both events are queued to the UI
                // thread and receive a new plain object as sender rather than this instance.
                if (GetAdError != null && _status == "error")
                {
                    Object sender = new object();
                    EventArgs e = new EventArgs();
                    Deployment.Current.Dispatcher.BeginInvoke(() => { GetAdError(sender, _errorCode, _errorDescription); });                    
                }
                else if (NewAdAvailable != null)
                {
                    Object sender = new object();
                    EventArgs e = new EventArgs();
                    Deployment.Current.Dispatcher.BeginInvoke(() => { NewAdAvailable(sender, e); });                    
                }
                // Every beacon URL from the reply is requested after the event is queued, whatever
                // the outcome was.
                foreach (string beaconT in beacons)
                {
                    myDataAccess.GetBeacon(beaconT, this);
                }
            }
            catch (Exception err)
            {
                string myErr2 = "";
                if (err.InnerException != null) myErr2 = err.InnerException.ToString();
                ErrorLog.PutError("Notifying User of new ad has failed", err.Message, myErr2, err.StackTrace, this);
                _status = "error";
                _errorCode = "108";
                _errorDescription = "Notifying User of new ad has failed, " + err.Message;
            }
            finally
            {
                // Restarts the paused timer so the next request begins one full interval after
                // this notification; with the 60000 default that is sixty seconds. It runs even
                // when notification failed, and is skipped after Dispose.
                if( getAdLoop != null)
                getAdLoop.Change(_adInterval, _adInterval);
            }
        }

        public void Dispose()
        {
            // Disposing and then setting the field to null also stops an in-progress request from
            // rearming the timer, because adTimer_Tick and notifyUser both check it for null.
            if (getAdLoop != null)
            {
                getAdLoop.Dispose();
                getAdLoop = null;
            }
            if (watcher != null)
            {
                // The unsubscribe works with a new delegate because delegate equality compares the
                // target and the method.
                watcher.StatusChanged -= new EventHandler<GeoPositionStatusChangedEventArgs>(watcher_StatusChanged);
                watcher.Stop();
            }
            Globals.Dispose();
        }

    }
}
