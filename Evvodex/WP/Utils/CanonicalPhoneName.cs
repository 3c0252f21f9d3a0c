using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Serialization;

namespace Evvodex.WP.Utils
{
  /// <summary>
  /// Reported and canonical manufacturer/model, and this entry's resolution status. 
  /// </summary>
  public class CanonicalPhoneName
  {
    /// <summary>
    /// Manufacturer, as reported by the phone. 
    /// </summary>
    public string ReportedManufacturer { get; set; }

    /// <summary>
    /// Phone model name, as reported by the phone. 
    /// </summary>
    public string ReportedModel { get; set; }

    /// <summary>
    /// Manufacturer, according to the public documentation. 
    /// </summary>
    public string CanonicalManufacturer { get; set; }

    /// <summary>
    /// Phone model name, according to the public documentation. 
    /// </summary>
    public string CanonicalModel { get; set; }

    /// <summary>
    /// Optional comments on resolution. 
    /// </summary>
    public string Comments { get; set; }

    /// <summary>
    /// Whether this item has been resolved. 
    /// </summary>
    public bool IsResolved { get; set; }

    /// <summary>
    /// Returns the canonical manufacturer/model combination for the phone. 
    /// </summary>
    public string FullCanonicalName
    {
      // Recomputed on every read, so it always reflects the current canonical values.
      get
      {
        // A null part concatenates as empty, so the space always remains: null manufacturer and
        // "Model 1" gives " Model 1", both null gives " ".
        return CanonicalManufacturer + " " + CanonicalModel;
      }
    }
  }
}
