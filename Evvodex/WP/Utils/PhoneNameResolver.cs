namespace Evvodex.WP.Utils
{
  /// <summary>
  /// Resolves the manufacturer/model a phone reports to its canonical name. 
  /// </summary>
  public static class PhoneNameResolver
  {
    /// <summary>
    /// Without an entry for the phone, its canonical name is the reported one, unresolved. 
    /// </summary>
    public static CanonicalPhoneName Resolve(string manufacturer, string model)
    {
      // No phone has an entry, so every call echoes its inputs as the canonical names and
      // IsResolved is always false.
      return new CanonicalPhoneName
      {
        ReportedManufacturer = manufacturer,
        ReportedModel = model,
        CanonicalManufacturer = manufacturer,
        CanonicalModel = model,
        IsResolved = false
      };
    }
  }
}
