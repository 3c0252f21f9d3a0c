using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Device.Location;
using Microsoft.Phone.Controls;
namespace SOMAWP8
{
  public partial class SomaAdViewer : UserControl
  {
    /// <summary>
    /// The five showHtml parts are joined with, in order, the viewport width, the viewport height,
    /// the background color and the image path to make one page.
    /// </summary>
    private const string showHtml1 ="<html><head><meta name=\"viewport\" content=\" width=";
    private const string showHtml2 =", height=";
    private const string showHtml3 =", initial-scale=1.5, user-scalable=yes\"/><title>Ralvato Ad Image</title></head><p style=\"text-align: center\" /><body BGCOLOR=";
    private const string showHtml4 ="><img src=\"";
    private const string showHtml5 ="\" style=\"vertical-align:middle\"/></body></html>";
    private string adClickThruUri = "";
    private string adPixelHeight = "";
    private string adPixelWidth = "";
    private SomaAd somaAd;
    private int _adspace;
    private int _pub;
    private int _adSpaceHeight;
    private int _adSpaceWidth;
    private int _age;
    private string _gender;
    private string _kws;
    private string _qs;
    private string _city;
    private string _country;
    private string _countrycode;
    private string _state;
    private string _zip;
    private string _gps;
    private string _background = "Theme";
    private int _adInterval;
    private bool _locationUseOK = true;
    private bool _showErrors;
    private bool _debug;
    private bool _modifyRM; 
    private SomaAd.FormatRequested _format= SomaAd.FormatRequested.img;
    private System.Threading.Timer animationTimer;
    private System.Windows.Media.Animation.Storyboard popupAd;
    private System.Windows.Media.Animation.Storyboard lowerAd;
    private System.Windows.Media.Animation.DoubleAnimation doubleAnimationPopup;
    private System.Windows.Media.Animation.DoubleAnimation doubleAnimationImagePopup;
    private System.Windows.Media.Animation.DoubleAnimation doubleAnimationRectangleUp;
    private System.Windows.Media.Animation.DoubleAnimation doubleAnimationLower;
    private System.Windows.Media.Animation.DoubleAnimation doubleAnimationImageLower;
    private System.Windows.Media.Animation.DoubleAnimation doubleAnimationRectangleDown;
    private int adCounter;
    private object showAdLock = new object();
    /// <summary>
    /// Builds the popup and lower storyboards once. Each one moves the browser, the image and the
    /// tap rectangle together, so a tap target exists only while the ad is raised.
    /// </summary>
    public SomaAdViewer()
    {
      // Required to initialize variables
      InitializeComponent();
      doubleAnimationPopup = new System.Windows.Media.Animation.DoubleAnimation();
      doubleAnimationImagePopup = new System.Windows.Media.Animation.DoubleAnimation();
      doubleAnimationRectangleUp = new System.Windows.Media.Animation.DoubleAnimation();
      doubleAnimationLower = new System.Windows.Media.Animation.DoubleAnimation();
      doubleAnimationImageLower = new System.Windows.Media.Animation.DoubleAnimation();
      doubleAnimationRectangleDown = new System.Windows.Media.Animation.DoubleAnimation();
      popupAd = new System.Windows.Media.Animation.Storyboard();
      lowerAd = new System.Windows.Media.Animation.Storyboard();

      doubleAnimationPopup.From = 0;
      doubleAnimationPopup.To = 100;
      doubleAnimationPopup.Duration = new Duration(TimeSpan.FromMilliseconds(500));
      System.Windows.Media.Animation.Storyboard.SetTarget(doubleAnimationPopup, webBrowserAdImage);
      System.Windows.Media.Animation.Storyboard.SetTargetProperty(doubleAnimationPopup, new PropertyPath(WebBrowser.HeightProperty));
      popupAd.Children.Add(doubleAnimationPopup);

      // The 80 is only a starting value. Before each image popup it is replaced with the height
      // computed for that image.
      doubleAnimationImagePopup.From = 0;
      doubleAnimationImagePopup.To = 80;
      doubleAnimationImagePopup.Duration = new Duration(TimeSpan.FromMilliseconds(500));
      System.Windows.Media.Animation.Storyboard.SetTarget(doubleAnimationImagePopup, imageAdImage);
      System.Windows.Media.Animation.Storyboard.SetTargetProperty(doubleAnimationImagePopup, new PropertyPath(Image.HeightProperty));
      popupAd.Children.Add(doubleAnimationImagePopup);

      doubleAnimationRectangleUp.From = 0;
      doubleAnimationRectangleUp.To = 100;
      doubleAnimationRectangleUp.Duration = new Duration(TimeSpan.FromMilliseconds(500));
      System.Windows.Media.Animation.Storyboard.SetTarget(doubleAnimationRectangleUp, rectangleForGestures);
      System.Windows.Media.Animation.Storyboard.SetTargetProperty(doubleAnimationRectangleUp, new PropertyPath(Rectangle.HeightProperty));
      popupAd.Children.Add(doubleAnimationRectangleUp);

      // The lower animations mirror the popup ones, and the image start is reset to the same
      // computed height, so the ad drops from wherever it rose to.
      doubleAnimationLower.From = 100;
      doubleAnimationLower.To = 0;
      doubleAnimationLower.Duration = new Duration(TimeSpan.FromMilliseconds(500));
      System.Windows.Media.Animation.Storyboard.SetTarget(doubleAnimationLower, webBrowserAdImage);
      System.Windows.Media.Animation.Storyboard.SetTargetProperty(doubleAnimationLower, new PropertyPath(WebBrowser.HeightProperty));
      lowerAd.Children.Add(doubleAnimationLower);

      doubleAnimationImageLower.From = 80;
      doubleAnimationImageLower.To = 0;
      doubleAnimationImageLower.Duration = new Duration(TimeSpan.FromMilliseconds(500));
      System.Windows.Media.Animation.Storyboard.SetTarget(doubleAnimationImageLower, imageAdImage);
      System.Windows.Media.Animation.Storyboard.SetTargetProperty(doubleAnimationImageLower, new PropertyPath(Image.HeightProperty));
      lowerAd.Children.Add(doubleAnimationImageLower);

      doubleAnimationRectangleDown.From = 100;
      doubleAnimationRectangleDown.To = 0;
      doubleAnimationRectangleDown.Duration = new Duration(TimeSpan.FromMilliseconds(500));
      System.Windows.Media.Animation.Storyboard.SetTarget(doubleAnimationRectangleDown, rectangleForGestures);
      System.Windows.Media.Animation.Storyboard.SetTargetProperty(doubleAnimationRectangleDown, new PropertyPath(Rectangle.HeightProperty));
      lowerAd.Children.Add(doubleAnimationRectangleDown);
    }

    /// <summary>
    /// Fills in only the values still at zero, so sizes and an interval set before the control
    /// loads are kept.
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      if (_adSpaceHeight==0)
      {
        _adSpaceHeight = (int)Application.Current.Host.Content.ActualHeight;
      }
      if (_adSpaceWidth ==0)
      {
        _adSpaceWidth = (int)Application.Current.Host.Content.ActualWidth;
      }
      if (_adInterval ==0)
      {
        // Sixty seconds in milliseconds, the same floor that the AdInterval setter enforces.
        _adInterval = 60000;
      }
    }
    public delegate void OnAdAvailable(object sender, EventArgs e);
    public event OnAdAvailable NewAdAvailable;
    public delegate void OnAdError(object sender, string ErrorCode, string ErrorDescription);
    public event OnAdError AdError;
    public delegate void OnAdClick(object sender, EventArgs e);
    public event OnAdClick AdClick;
    /// <summary>
    ///  Sets the content ID for the Ad request. Must be an integer 100000000-1073741823
    /// </summary>
    public int Adspace
    {
      get { return _adspace; }
      // Setters like this one store the value and also push it to a live SomaAd, so a change made
      // after StartAds reaches the running request source.
      set 
      {
          _adspace = value;
          if (somaAd != null)
          {
              somaAd.Adspace = _adspace;
          }
      }
    }
    /// <summary>
    ///  Sets the publisher ID for the ad request. Must be an integer 100000000-1073741823
    /// </summary>
    public int Pub
    {
      get { return _pub; }
      set 
      { 
          _pub = value;
          if (somaAd != null)
          {
              somaAd.Pub = _pub;
          }
      }
    }
    /// <summary>
    /// Sets the height of the ad space. Highly recommened to always send this specific
    /// when calling Somaad.GetAd.  If this is not specified but set when Start is called in SomaAdViewer 
    /// the framework will automatically assign.
    /// </summary>
    public int AdSpaceHeight
    {
      get { return _adSpaceHeight; }
      set 
      { 
          _adSpaceHeight = value;
          if (somaAd != null)
          {
              somaAd.AdSpaceHeight = _adSpaceHeight;
          }
      }
    }
    /// <summary>
    /// Sets the width of the ad space.  Highly recommened to always send this specific.
    /// If this is not specified but set when Start is called in SomaAdViewer 
    /// the framework will automatically assign.
    /// </summary>
    public int AdSpaceWidth
    {
      get { return _adSpaceWidth; }
      set 
      { 
          _adSpaceWidth = value;
          if (somaAd != null)
          {
              somaAd.AdSpaceWidth = _adSpaceWidth;
          }
      }
    }
    /// <summary>
    /// Sets the interval between ad requests. The minimum is 60 seconds. Defaults when not set to 60 seconds.
    /// The SDK will manage this and not make a request too often.
    /// </summary>
    public int AdInterval
    {
      get { return _adInterval; }
      set 
      {
        // Any value of 60000 or less becomes 60000. For example, 30000 is stored as 60000, and
        // 90000 is kept as is.
        if (value > 60000)
        {
          _adInterval = value;
        }
        else
        {
           _adInterval = 60000;
        }
        if (somaAd != null)
        {
            somaAd.AdInterval = _adInterval;
        }
      }
    }
    /// <summary>
    /// When set to true (default) will use the location data to improved the ad targeting if location data is enabled on the device.
    /// </summary>
    public bool LocationUseOK
    {
      get { return _locationUseOK; }
      // Unlike the targeting setters, this one and Debug, Format and ModifyRM do not touch a live
      // SomaAd. They are copied over only in StartAds.
      set { _locationUseOK = value; }
    }
    /// <summary>
    /// When set to true run the ad request in debug test mode.  The sdk provides specific test adsapces and publisher ids you can use to test
    /// all aspects of the framework.
    /// </summary>
    public bool Debug
    {
      get { return _debug; }
      set { _debug = value; }
    }
    /// <summary>
    /// Sets the ad format wanted for this ad request.  This uses the enum typeof(SomaAd.FormatRequested.img or typeof(SomaAd.FormatRequested.txt)
    /// </summary>
    public SomaAd.FormatRequested Format
    {
      get { return _format; }
      set { _format = value;}
    }

    public bool ModifyRM
    {
      get { return _modifyRM; }
      set { _modifyRM = value; }
    }
    
    /// <summary>
    /// Sets the age of the user for targeting
    /// </summary>
    public int Age
    {
      get { return _age; }
      set 
      { 
        _age = value;
        if (somaAd != null)
        {
           somaAd.Age = _age;
        }
      }
    }
    /// <summary>
    ///  Sets the gender of the user, may be set to "m"  or "f".
    /// </summary>
    public string Gender
    {
      get { return _gender; }
      set 
      {
        // Values other than "m" and "f" are dropped without notice, and the previous gender stays
        // in effect.
        if ((value == "m") || (value == "f"))
        {
          _gender = value;
          if (somaAd != null)
          {
              somaAd.Gender = _gender;
          }
        }
      }
    }
    /// <summary>
    /// Sets the keywords to be used for ad targeting. Separate keywords with spaces.
    /// </summary>
    public string Kws
    {
      get { return _kws; }
      set 
      { 
        _kws = value;
        if (somaAd != null)
        {
            somaAd.Kws = _kws;
        }
      }
    }
    /// <summary>
    /// Used as additional keywords for targeting.
    /// </summary>
    public string Qs
    {
      get { return _qs; }
      set 
      { 
        _qs = value;
        if (somaAd != null)
        {
            somaAd.Qs = _qs;
        }
      }
    }
    /// <summary>
    /// Sets the city for the user.
    /// </summary>
    public string City
    {
      get { return _city; }
      set 
      { 
        _city = value;
        if (somaAd != null)
        {
            somaAd.City = _city;
        }
      }
    }
    /// <summary>
    /// Sets the country name for the user.
    /// </summary>
    public string Country
    {
      get { return _country; }
      set 
      { 
        _country = value;
        if (somaAd != null)
        {
            somaAd.Country = _country;
        }
      }
    }
    /// <summary>
    /// Sets the numeric country code, ISO 3166-1, for the user.
    /// </summary>
    public string Countrycode
    {
      get { return _countrycode; }
      set 
      { 
        _countrycode = value;
        if (somaAd != null)
        {
            somaAd.Countrycode = _countrycode;
        }
      }
    }
    /// <summary>
    /// Sets the State for the user.
    /// </summary>
    public string State
    {
      get { return _state; }
      set 
      { 
        _state = value;
        if (somaAd != null)
        {
            somaAd.State = _state;
        }
      }
    }
    /// <summary>
    /// Sets the zip/postal code for the user.
    /// </summary>
    public string Zip
    {
      get { return _zip; }
      set 
      { 
        _zip = value;
        if (somaAd != null)
        {
            somaAd.Zip = _zip;
        }
      }
    }
    /// <summary>
    /// Sets the latitude and longitude of the device, this will get set automatically by the SDK if LocationUseOK is true
    /// </summary>
    public string Gps
    {
      get { return _gps; }
      set 
      {
        _gps = value;
        if (somaAd != null)
        {
            somaAd.Gps = _gps;
        }
       }
    }
    /// <summary>
    /// The RalvatoSDK by default uses the Phone Chrome color for the background, this allows changing this and sets the web browser background elemnent.
    /// To set this use common names that are understood by the XAML language, names like "Black" are converted to named stings like "#FF000000" set here.  So when
    /// asking to set this you should use forms like BackgroundColor = "#FF336ebf" to get a blue background.
    /// </summary>
    public string BackgroundColor
    {
      get { return _background; }
      set { _background = value; }
    }
    /// <summary>
    /// Used in by developers in debug mode gives error messages from the SDK.  Default is false
    /// </summary>
    public bool ShowErrors
    {
      get { return _showErrors; }
      set { _showErrors = value; }
    }
    /// <summary>
    /// This will up up a popup ad of the given dimensions without distrubing the users input.  SeePopupAdDuration as well.
    /// </summary>
    private bool _popupAd;
    public bool PopupAd
    {
      get { return _popupAd; }
      set { _popupAd = value; }
    }
    private int _popupAdDuration = 10000;
    /// <summary>
    /// This will up up a popup ad of the set dimensions without distrubing the users input for this long in milliseconds. Defaults to 10000 (10 seconds) and 
    /// This will be used in the ad format is changed to a popup ad within the existing web browser element the ad adapter uses.  Only valid when PopupAd = true.
    /// </summary>
    public int PopupAdDuration
    {
      get { return _popupAdDuration; }
      set 
      { 
        _popupAdDuration = value;
        // Values below 10000 ms are raised to 10000, so the popup stays up for at least ten
        // seconds.
        if (_popupAdDuration < 10000)
        {
          _popupAdDuration = 10000;
        }
      }
    }
    private string _status="stopped";
    /// <summary>
    /// returns "started" if StartAds was called, "stopped" if StopAds was called
    /// </summary>
    public string Status
    {
      get { return _status; }
      set { _status = value; }
    }
    /// <summary>
    /// Starts showing periodic ads.
    /// </summary>
    public void StartAds()
    {
      var OS = System.Environment.OSVersion;
      var version = OS.Version;
      var strPlatform = OS.Platform.ToString();
      version.ToString();
      var intBuild = version.Build;
      intBuild.ToString();
      var intMajor = version.Major;
      intMajor.ToString();
      var intMinor = version.Minor;
      intMinor.ToString();
      var intRevision = version.Revision;
      intRevision.ToString();
      _status = "started";
      // Collapses the popup targets first, so the first popup animation rises from zero height.
      if (_popupAd)
      {
        webBrowserAdImage.Height = 0;
        rectangleForGestures.Height = 0;
      }
      // One SomaAd is created and then reused across StartAds and StopAds calls.
      if (somaAd == null)
      {
        somaAd = new SomaAd();
      }
      // Removing the handler before adding it keeps repeated StartAds calls from subscribing
      // twice, which would show each ad twice.
      somaAd.NewAdAvailable -= somaAd_NewAdAvailable;
      somaAd.NewAdAvailable += somaAd_NewAdAvailable;
      somaAd.Adspace = _adspace;
      somaAd.Pub = _pub;
      somaAd.AdSpaceHeight = _adSpaceHeight;
      somaAd.AdSpaceWidth = _adSpaceWidth;
      somaAd.AdInterval = _adInterval;
      somaAd.Debug = _debug;
      somaAd.LocationUseOK = _locationUseOK;
      somaAd.Format = _format;
      somaAd.ModifyRM = _modifyRM;
      // Optional targeting is copied only when set, that is a non-zero age or a non-null string,
      // so unset fields leave the SomaAd's own values alone.
      if (_age != 0)
      {
        somaAd.Age = _age;
      }
      if (_city != null)
      {
        somaAd.City = _city;
      }
      if (_country != null)
      {
        somaAd.Country = _country;
      }
      if (_countrycode != null)
      {
        somaAd.Countrycode = _countrycode;
      }
      if (_gender != null)
      {
        somaAd.Gender = _gender;
      }
      if (_gps != null)
      {
        somaAd.Gps = _gps;
      }
      if (_kws != null)
      {
        somaAd.Kws = _kws;
      }
      if (_qs != null)
      {
        somaAd.Qs = _qs;
      }
      if (_state != null)
      {
        somaAd.State = _state;
      }
      if (_zip != null)
      {
        somaAd.Zip = _zip;
      }
      somaAd.GetAd();
    }

    /// <summary>
    /// Stops showing periodic ads.
    /// </summary>
    public void StopAds()
    {
      // Only unsubscribes and hides the views. The SomaAd is kept so that StartAds can resume with
      // it.
      _status = "stopped";
      if (somaAd != null)
      {
        somaAd.NewAdAvailable -= somaAd_NewAdAvailable;
      }
      webBrowserAdImage.Visibility = Visibility.Collapsed;
      imageAdImage.Visibility = Visibility.Collapsed;
    }
    /// <summary>
    /// Used to dispose the ad source and clear event handlers.
    /// </summary>
    public void Dispose()
    {
      if (somaAd != null)
      {
        somaAd.NewAdAvailable -= somaAd_NewAdAvailable;
        somaAd.Dispose();
      }
    }
    /// <summary>
    /// called when new ad is availalbe.
    /// </summary>
    private void somaAd_NewAdAvailable(object sender, EventArgs e)
    {
      try
      {
        // Counts every callback, including error results.
        adCounter += 1;
        if (somaAd.Status == "error")
        {
          if (AdError != null)
          {
            object obj = new object();
            EventArgs args = new EventArgs();
            AdError(obj, somaAd.ErrorCode, somaAd.ErrorDescription);
          }

          // Clearing the click-through means a tap after an error opens no browser.
          adClickThruUri = "";

          if (_showErrors)
          {
            webBrowserAdImage.NavigateToString("\r\n          <!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">\r\n          <html>\r\n          <meta name=\"viewport\" content=\"width=" 
              + AdSpaceWidth
              + showHtml2
              + AdSpaceHeight
              + ", initial-scale=1.5, user-scalable=no\"/>\r\n          <head><title>Ralvato Ad Error</title></head>\r\n          <body>\r\n          <p>Error Code: " 
              + somaAd.ErrorCode 
              + "</p>\r\n          <p> " 
              + somaAd.ErrorDescription
              + "\r\n          </p></body>\r\n          </html>\r\n          ");
          }
        }
        else
        {
          if (NewAdAvailable != null)
          {
            object obj = new object();
            EventArgs args = new EventArgs();
            NewAdAvailable(obj, args);
          }

          // Serializes the ad display so that two callbacks cannot interleave their updates to the
          // shared views and animation fields.
          lock (showAdLock)
          {
            if (somaAd.AdType == "IMG")
            {
              if ((somaAd.ContentType == "png") || (somaAd.ContentType == "jpg"))
              {
                // this is a png or jpg image, set the image element and go.
                imageAdImage.Source = somaAd.AdImage;
                double aspectHeight = somaAd.AdImage.PixelHeight;
                double aspectWidth = somaAd.AdImage.PixelWidth;
                // Keeps the image's aspect ratio at the control's width. For example, a 300x50
                // image at a width of 480 gives 480 / (300 / 50) = 80.
                imageAdImage.Height = imageAdImage.Width / (aspectWidth / aspectHeight);
                // The height is capped at the control's own height, so a tall image cannot
                // overflow the ad area.
                if (imageAdImage.Height > this.Height)
                {
                  imageAdImage.Height = this.Height;
                }
                webBrowserAdImage.Visibility = Visibility.Collapsed;
                imageAdImage.Visibility = Visibility.Visible;
                adClickThruUri = somaAd.Uri;
                if (PopupAd)
                {
                  // Image ads need no navigation, so the popup starts here instead of in
                  // LoadCompleted.
                  doubleAnimationImagePopup.To = imageAdImage.Height;
                  doubleAnimationImageLower.From = imageAdImage.Height;
                  popupAd.Begin();
                  object state = new object();
                  System.Threading.TimerCallback callBack = new System.Threading.TimerCallback(animationTimer_Tick);
                  // A period of 0 makes this a one-shot timer that fires once after the popup
                  // duration to lower the ad.
                  animationTimer = new System.Threading.Timer(callBack, state, _popupAdDuration, 0);
                }
              }
              else
              {
                // using web browser method
                webBrowserAdImage.Visibility = Visibility.Collapsed;
                imageAdImage.Visibility = Visibility.Collapsed;
                string bColorL;
                // A GIF, or an image reporting zero height, gets a fixed 300x50 viewport. Images
                // taller than 100 pixels use the browser's current size, and smaller ones use
                // their own pixel size.
                if ((somaAd.AdImage.PixelHeight == 0) || (somaAd.ContentType == "gif"))
                {
                  adPixelHeight = "50";
                  adPixelWidth = "300";
                }
                else if (somaAd.AdImage.PixelHeight > 100)
                {
                  adPixelHeight = webBrowserAdImage.ActualHeight.ToString();
                  adPixelWidth = webBrowserAdImage.ActualWidth.ToString();
                }
                else
                {
                  adPixelHeight = somaAd.AdImage.PixelHeight.ToString();
                  adPixelWidth = somaAd.AdImage.PixelWidth.ToString();
                }
                adClickThruUri = somaAd.Uri;
                // "Theme" maps a white phone background to opaque white and any other background
                // to fully transparent.
                if (_background != "Theme")
                {
                  bColorL = _background;
                }
                else
                {
                  if (Application.Current.Resources["PhoneBackgroundColor"].ToString() == "#FFFFFFFF")
                  {
                    bColorL = "#FFFFFFFF";
                  }
                  else
                  {
                    bColorL = "#00000000";
                  }
                }
                string htmlString = 
                  showHtml1
                  + adPixelWidth
                  + showHtml2
                  + adPixelHeight
                  + showHtml3
                  + bColorL
                  + showHtml4
                  + somaAd.AdImageFileName.Substring(5, somaAd.AdImageFileName.Length-5)
                  + showHtml5;
                // write local html file to be opened by the browser. Clean up first any left from a file delite failure
                IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
                if (!(store.DirectoryExists(Globals.appPath)))
                {
                  store.CreateDirectory(Globals.appPath);
                }
                // GetFileNames returns bare names without the directory, which is why the prefix
                // check compares the first eight characters of the name itself.
                var findHtmlFiles = Globals.appPath + "\\htmlFile*";
                string[] staleHtmlFiles = store.GetFileNames(findHtmlFiles);
                // Only files numbered below the counter minus 10 are deleted, so about the last
                // ten pages survive. For example, with a counter of 25, files 0 to 14 go and files
                // 15 to 24 stay.
                int toClearCount = (Globals.htmlFileCount - 10);
                foreach (string file in staleHtmlFiles)
                {
                  int minNum;
                  // Requires at least one character between "htmlFile" and the first dot. For
                  // "htmlFile12.html", that gives Substring(8, 2) = "12". A part that is not
                  // numeric throws and ends this display through the catch.
                  if ((file.Length > 7) && (file.Substring(0, 8) == "htmlFile") && ((file.IndexOf(".") - 8) > 0))
                  {
                    minNum=(System.Convert.ToInt32(file.Substring(8, file.IndexOf(".")-8)));
                    if (minNum < toClearCount)
                    {
                      store.DeleteFile(Globals.appPath + "\\" + file);
                    }
                  }
                }
                string htmlFile = "\\htmlFile" + Globals.htmlFileCount + ".html";
                // The counter advances before the write, so each ad gets a new file name and never
                // collides with a page the browser may still hold.
                Globals.htmlFileCount += 1;
                System.IO.IsolatedStorage.IsolatedStorageFileStream myFileStream = store.OpenFile(Globals.appPath + htmlFile, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);
                System.IO.StreamWriter writer = new System.IO.StreamWriter(myFileStream);
                writer.Write(htmlString);
                writer.Close();
                writer.Dispose();
                myFileStream.Close();
                myFileStream.Dispose();
                webBrowserAdImage.Base = Globals.appPath;// for frame fails and form posts base path is then set to allow this
                webBrowserAdImage.Visibility = Visibility.Visible;
                webBrowserAdImage.Navigate(new Uri(htmlFile, UriKind.Relative));
              }
            }
            else if (somaAd.AdType == "RICHMEDIA")
            {
              webBrowserAdImage.Visibility = Visibility.Visible;
              imageAdImage.Visibility = Visibility.Collapsed;
              // Rich media markup is placed into a bare body with no viewport or background
              // settings.
              string bodyHtml = "<html><body>" + somaAd.MediaData + "</body></html>";

              webBrowserAdImage.NavigateToString(bodyHtml);
            }
            else
            {
              // must be a TXT ad, Set the browser to setting so shows the text block anda wants recived size
              webBrowserAdImage.Visibility = Visibility.Visible;
              imageAdImage.Visibility = Visibility.Collapsed;
              // Text ads are sized to the ad space, not to the pixel size of any image.
              webBrowserAdImage.NavigateToString("\r\n          <!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">\r\n          <html>\r\n          <meta name=\"viewport\" content=\"width="
              + AdSpaceWidth
              + showHtml2
              + AdSpaceHeight
              + ", initial-scale=1.5, user-scalable=no\"/>\r\n          <head><title>Ralvato Ad Text</title></head>\r\n          <body>"
              + somaAd.AdText +
              "        \r\n          </body>\r\n          </html>\r\n          ");
            }
          }
        }
      }
      catch (System.SystemException exec)
      {
        // Failures are logged and not rethrown, so a bad ad does not propagate out of the SomaAd
        // callback.
        ErrorLog.PutError("Failure while displaying ad", exec.Message, exec.StackTrace, "", somaAd);
      }
      catch (System.IO.IsolatedStorage.IsolatedStorageException isoExec)
      {
        ErrorLog.PutError("Isolated Storage failure while displaying ad", isoExec.Message, isoExec.StackTrace, "", somaAd);
      }
      return;
    }

    /// <summary>
    /// For browser ads, the views and the popup are shown only once the page has finished loading,
    /// which avoids raising an empty frame.
    /// </summary>
    private void webBrowserAdImage_LoadCompleted(object sender, NavigationEventArgs e)
    {
      webBrowserAdImage.Visibility = Visibility.Visible;
      imageAdImage.Visibility = Visibility.Collapsed;
      if (this.PopupAd)
      {
        popupAd.Begin();
        object state = new object();
        System.Threading.TimerCallback callBack = new System.Threading.TimerCallback(animationTimer_Tick);
        animationTimer = new System.Threading.Timer(callBack, state, _popupAdDuration, 0);  
      }
    }

    /// <summary>
    /// Runs on a thread-pool thread. The storyboard must be started on the UI thread, so it is
    /// dispatched there.
    /// </summary>
    private void animationTimer_Tick(object myState)
    {
      Deployment.Current.Dispatcher.BeginInvoke(() =>
      {
        this.lowerAdOnTime();
      }
      );
      // Change(-1, -1) disables the timer so it cannot fire again.
      animationTimer.Change(-1, -1);
    }

    private void lowerAdOnTime()
    {
      lowerAd.Begin();
    }
    private void rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // AdClick is raised on every tap, even when there is no click-through address to open.
      if (AdClick != null)
      {
        object obj = new object();
        EventArgs args = new EventArgs();
        AdClick(obj, args);
      }
      string itemType = somaAd.ContentType;
      if (adClickThruUri != "")
      {
        var webBrowserTask = new Microsoft.Phone.Tasks.WebBrowserTask();
        webBrowserTask.Uri = new Uri(adClickThruUri);
        webBrowserTask.Show();
      }
    }

    /// <summary>
    /// Runs on every layout pass. It replaces the browser content with a page that has the theme
    /// background and the last ad's pixel size, but no image.
    /// </summary>
    private void UserControl_LayoutUpdated(object sender, EventArgs e)
    {
      var resource = Resources["PhoneBackgroundColor"].ToString();
      string bColor;
      if (Resources["PhoneBackgroundColor"].ToString() == "#FFFFFFFF")
      {
        bColor = "#FFFFFFFF";
      }
      else
      {
        bColor = "#00000000";
      }
      webBrowserAdImage.NavigateToString(showHtml1 
        + adPixelWidth 
        + showHtml2 
        + adPixelHeight 
        + showHtml3 
        + bColor 
        +  "> \r\n              </a>\r\n              </body>\r\n              </html>");

    }
  }
}
