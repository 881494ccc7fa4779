/*
 * Exposes the fixed application identifier string and its major version number, 6.
 */
namespace Ralleria.VOCALOID.Identifier {
  public static class Application {
    public static string AppID {
      get {
        return "VOCALOID6";
      }
    }
    public static int majorVersion {
      get {
        return 6;
      }
    }
  }
}
