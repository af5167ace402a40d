/*
 * Wraps a vendor and the license it creates, exposing authorization state, a text report,
 * per-module checks and use counting. Once started, a timer re-creates the license from the vendor
 * on each tick and raises TimedAuthorizationFailure when the new license is not authorized. Both
 * the timer and SubtractUses replace the license field, so every property reads whichever license
 * was assigned last.
 */
using System;
using System.Timers;

namespace CopyProtection {
  public class AuthorizationResult : IAuthorizationResult, IDisposable {
    #region Public Events
    public event EventHandler TimedAuthorizationFailure;
    #endregion
    #region Construction
    public AuthorizationResult(IVendor vendor) {
      this.vendor = vendor;

      license = vendor.CreateLicense();

      // The timer does not tick until StartAuthorizationTimer is called, and its interval stays at
      // the default 100 ms unless the TimeSpan overload sets it.
      authorizationTimer = new System.Timers.Timer();
      authorizationTimer.Stop();
      authorizationTimer.Elapsed += new ElapsedEventHandler(AuthorizationTimer_Elapsed);
    }

    ~AuthorizationResult() {
      Dispose(false);
    }
    #endregion
    #region IDisposable Implementation
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Objects are released only on an explicit Dispose, and the finalizer path does nothing.
    /// Disposing also disposes the vendor passed to the constructor.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      if (disposing) {
        authorizationTimer.Dispose();
        vendor.Dispose();
      }
    }
    #endregion
    #region Public Properties
    public bool Authorized {
      get { return license.Authorized; }
    }

    public bool ProductIsFullyOwned {
      get { return license.ProductIsFullyOwned; }
    }

    public static string ReportSeparator {
      get { return reportSeparator; }
    }

    public string PublicSecurityKey {
      get { return vendor.PublicSecurityKey; }
    }
    #endregion
    #region Interface

    /// <summary>
    /// With vendor name "V", license report "L", an empty module report and key "K", the result is
    /// "V;L;K;": each entry ends with the separator, and null or empty entries are skipped.
    /// </summary>
    public string AuthorizationReport() {
      string report = vendor.Name + ReportSeparator;
      report = AddReportEntry(report, license.Report());
      report = AddReportEntry(report, vendor.ModuleReport());
      report = AddReportEntry(report, vendor.PublicSecurityKey);

      return report;
    }

    public bool IsModuleAuthorized(int moduleNumber) {
      return Authorized && vendor.IsModuleLicensed(moduleNumber);
    }

    public string ExpiryWarning() {
      return license.ExpiryWarning();
    }

    public void SubtractUses(int usesUsed) {
      // The vendor returns a fresh license that replaces the current one; in every other case
      // nothing changes.
      if (license.LimitedNumberOfUses && (vendor is IUseLimitedVendor)) {
        IUseLimitedVendor useLimitedVendor = (IUseLimitedVendor)vendor;
        license = useLimitedVendor.SubtractUses(usesUsed);
      }
    }
    #endregion
    #region Helpers
    private static string AddReportEntry(string report, string entry) {
      if (!string.IsNullOrEmpty(entry))
        report += entry + ReportSeparator;

      return report;
    }
    #endregion
    #region Authorization Timer
    public void StartAuthorizationTimer(TimeSpan authorizationInterval) {
      // TimeSpan.FromMinutes(5) becomes 300000; a zero or negative interval makes the timer throw.
      authorizationTimer.Interval = authorizationInterval.TotalMilliseconds;

      StartAuthorizationTimer();
    }

    public void StartAuthorizationTimer() {
      authorizationTimer.Start();
    }

    public void StopAuthorizationTimer() {
      authorizationTimer.Stop();
    }

    /// <summary>
    /// By default this runs on a thread-pool thread, so TimedAuthorizationFailure handlers may run
    /// off the caller's thread.
    /// </summary>
    private void AuthorizationTimer_Elapsed(object sender, ElapsedEventArgs e) {
      license = vendor.CreateLicense();
      if (!Authorized) {
        OnTimedAuthorizationFailure(new EventArgs());
      }
    }

    protected void OnTimedAuthorizationFailure(EventArgs e) {
      if (TimedAuthorizationFailure != null)
        TimedAuthorizationFailure(this, e);
    }
    #endregion
    #region Fields
    private ILicense license;

    private readonly IVendor vendor;

    private const string reportSeparator = ";";
    private readonly System.Timers.Timer authorizationTimer;
    #endregion
  }
}
