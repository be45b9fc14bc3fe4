namespace ComponentArt.Silverlight.UI
{
  /// <summary>
  /// A control whose licence Licensing.VerifyLicense checks; the control decides how it runs
  /// unlicensed (most show Licensing.ShowWarning over themselves).
  /// </summary>
  public interface IControl
  {
    void TreatAsUnlicensed();
  }
}
